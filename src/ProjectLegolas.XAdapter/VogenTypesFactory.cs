/*
 * Supplies System.Text.Json with converters for the types in a static table, building each
 * converter lazily on first request and sharing that one instance afterwards.
 */
using ProjectLegolas.XAdapter.Journal.Entities;

using System.Text.Json;
using System.Text.Json.Serialization;

namespace ProjectLegolas.XAdapter;

public class VogenTypesFactory : JsonConverterFactory
{
  private static readonly Dictionary<Type, Lazy<JsonConverter>> _lookup = new()
  {
      { typeof(DeletedTransactionId), new (() => new DeletedTransactionId.DeletedTransactionIdSystemTextJsonConverter()) },

  };

  public VogenTypesFactory()
  {
  }

  public override bool CanConvert(Type typeToConvert)
  {
    // Matches the exact type only.
    return _lookup.ContainsKey(typeToConvert);
  }

  public override JsonConverter? CreateConverter(
      Type typeToConvert,
      JsonSerializerOptions options)
  {
    // An unlisted type throws KeyNotFoundException here.
    return _lookup[typeToConvert].Value;
  }
}
