// ReSharper disable CheckNamespace
namespace ProjectLegolas.XAdapter.Journal.Entities;

public readonly partial struct DeletedTransactionId
{
    public partial class EfCoreValueComparer
    {
        /// <summary>
        /// Two uninitialized ids count as equal; once either side is initialized, the result is
        /// left.Equals(right).
        /// </summary>
        private static bool DoCompare(DeletedTransactionId left, DeletedTransactionId right)
            => left.IsInitialized() || right.IsInitialized() ? left.Equals(right) : true;
    }
}
