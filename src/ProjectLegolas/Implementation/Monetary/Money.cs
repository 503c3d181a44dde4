/*
 * Immutable amount tagged with a currency code string, with value equality from the record.
 */
namespace ProjectLegolas.Implementation.Monetary;

public record Money(string Currency, decimal Amount);
