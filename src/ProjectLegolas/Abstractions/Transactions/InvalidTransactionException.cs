/*
 * Exception that carries only a message, for a transaction judged invalid.
 */
namespace ProjectLegolas.Abstractions.Transactions;

public class InvalidTransactionException(string message) : Exception(message);
