// Stand-in for Morabaa X's common library (Morabaa.X.Common.Core), which no registry serves: only the members this project calls.
namespace Morabaa.X.Common.Core.Entities;

public abstract class GuidEntity : IGuidEntity
{
    public Guid Id { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
}
