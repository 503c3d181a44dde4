using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Vogen;
using System.ComponentModel;
// ReSharper disable CheckNamespace

namespace ProjectLegolas.XAdapter.Journal.Entities;

/// <summary> 
/// Represents an ID for a deleted transaction.
/// </summary> 
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage,global::System.CodeDom.Compiler.GeneratedCode("Vogen", "8.0.0.0")]
[global::System.Text.Json.Serialization.JsonConverter(typeof(DeletedTransactionIdSystemTextJsonConverter))]
[global::System.ComponentModel.TypeConverter(typeof(DeletedTransactionIdTypeConverter))]
[DebuggerTypeProxy(typeof(DeletedTransactionIdDebugView))]
[DebuggerDisplay("Underlying type: System.Ulid, Value = { _value }")]
public readonly partial struct DeletedTransactionId : IEquatable<DeletedTransactionId>, IEquatable<System.Ulid>, IComparable<DeletedTransactionId>, IComparable
#if NET7_0_OR_GREATER
, global::System.IParsable<DeletedTransactionId>,global::System.ISpanParsable<DeletedTransactionId>
#endif
#if NET7_0_OR_GREATER
,global::System.IFormattable, global::System.ISpanFormattable, global::System.IUtf8SpanFormattable
#endif
{
    private readonly bool _isInitialized;
    private readonly System.Ulid _value;
    /// <summary>
    /// Holds the actual value when the value object is initialized.
    /// </summary>
    /// <exception cref="InvalidOperationException">When accessed when not initialized</exception>
    public System.Ulid Value
    {
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [global::System.Diagnostics.DebuggerStepThrough]
        get
        {
            EnsureInitialized();
            return _value;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [global::System.Diagnostics.DebuggerStepThrough]
    public DeletedTransactionId()
    {
        _value = default;
        _isInitialized = false;
    }
    
    [global::System.Diagnostics.DebuggerStepThrough]
    private DeletedTransactionId(System.Ulid value)
    {
        _value = (value);
        _isInitialized = true;
    }
    
    /// <summary>
    /// Creates a <see cref="DeletedTransactionId"/> instance.
    /// </summary>
    /// <param name="value">The underlying value.</param>
    /// <returns>An instance of <see cref="DeletedTransactionId"/>.</returns>
    /// <exception cref="Vogen.ValueObjectValidationException">When the value cannot be validated by user code</exception>
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static DeletedTransactionId From(System.Ulid value)
    {
        return new DeletedTransactionId(value);
    }

    /// <summary>
    /// Attempts to create a <see cref="DeletedTransactionId"/> - notifies callers if it could not.
    /// </summary>
    /// <param name="value">The underlying value.</param>
    /// <param name="vo">An instance of a <see cref="DeletedTransactionId"/>.</param>
    /// <returns><c>true</c> if the instance was created; <c>false</c> otherwise.</returns>
    /// <remarks>
    /// A "Try" method does the work but gives users a choice on what to do with successful or unsuccessful creation.
    /// If it's not successful then <paramref name="vo"/> is set to null.
    /// </remarks>
    public static bool TryFrom([global::System.Diagnostics.CodeAnalysis.NotNullWhen(true)] System.Ulid value,
        [global::System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out DeletedTransactionId vo)
    {
        vo = new DeletedTransactionId(value);
        return true;
    }

    /// <summary>
    /// Attempts to create an instance of a <see cref="DeletedTransactionId"/> returned in
    /// an instance of <see cref="ValueObjectOrError{DeletedTransactionId}"/>.
    /// </summary>
    /// <param name="value">The underlying value.</param>
    /// <returns><see cref="ValueObjectOrError{DeletedTransactionId}"/>You should either use <see cref="ValueObjectOrError{DeletedTransactionId}.IsSuccess"/> first to
    /// see if it was valid. A failure will return the validation error messages.</returns>
    public static ValueObjectOrError<DeletedTransactionId> TryFrom(System.Ulid value)
        => new (new DeletedTransactionId(value));

    /// <summary>
    /// Determines whether the value object is initialized or not.
    /// </summary>
    /// <returns><c>true</c> if the value object was created with a value</returns>
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public bool IsInitialized()
    {
        return _isInitialized;
    }
    
    /// <summary>
    /// Explicitly converts a <see cref="System.Ulid"/> to a <see cref="DeletedTransactionId"/>.
    /// </summary>
    /// <param name="value">The underlying type to convert from</param>
    public static explicit operator DeletedTransactionId(System.Ulid value) => From(value);

    /// <summary>
    /// Explicitly converts a <see cref="DeletedTransactionId"/> to a <see cref="System.Ulid"/>.
    /// </summary>
    /// <param name="value">The value object to convert from</param>
    public static explicit operator global::System.Ulid(DeletedTransactionId value) => value.Value;

    private static DeletedTransactionId __Deserialize(System.Ulid value)
    {
        return new DeletedTransactionId(value);
    }
    
    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    /// <param name="other">The item to compare to the current item.</param>
    /// <returns><c>true</c> if the underlying values are equal, <c>false</c> otherwise.</returns>
    public bool Equals(DeletedTransactionId other)
    {
        if (!IsInitialized() || !other.IsInitialized())
        {
            return false;
        }

        return EqualityComparer<System.Ulid>.Default.Equals(Value, other.Value);
    }
    
    public bool Equals(DeletedTransactionId other, IEqualityComparer<DeletedTransactionId> comparer)
    {
        return comparer.Equals(this, other);
    }

    /// <summary>
    /// Compares the underlying value against another primitive.
    /// </summary>
    /// <param name="primitive">The primitive to compare to.</param>
    /// <returns><c>true</c> if the primitive is equal to the underlying value, <c>false</c> otherwise.</returns>
    public bool Equals(System.Ulid primitive)
        => Value.Equals(primitive);

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="obj">The object to compare with the underlying value.</param>
    /// <returns><c>true</c> if the specified object is equal to the underlying value, otherwise, <c>false</c>.</returns>
    public override bool Equals(object obj) => obj is DeletedTransactionId other && Equals(other);

    /// <summary>
    /// Returns the value equality of the underlying type.
    /// </summary>
    /// <param name="left">the left hand of the == operator</param>
    /// <param name="right">the right hand of the == operator</param>
    /// <returns><c>true</c> if the underlying values are equal</returns>
    public static bool operator ==(DeletedTransactionId left, DeletedTransactionId right)
        => left.Equals(right);

    /// <summary>
    /// Returns the value inequality of the underlying type.
    /// </summary>
    /// <param name="left">the left hand of the == operator</param>
    /// <param name="right">the right hand of the == operator</param>
    /// <returns><c>true</c> if the underlying values are not equal</returns>
    public static bool operator !=(DeletedTransactionId left, DeletedTransactionId right) 
        => !(left == right);
    
    /// <summary>
    /// Returns the value equality of the underlying type.
    /// </summary>
    /// <param name="left">the left hand of the == operator</param>
    /// <param name="right">the right hand of the == operator</param>
    /// <returns><c>true</c> if the values are equal else <c>false</c></returns>
    public static bool operator ==(DeletedTransactionId left, System.Ulid right)
        => left.Value.Equals(right);

    /// <summary>
    /// Returns the value equality of the underlying type.
    /// </summary>
    /// <param name="left">the left hand of the == operator</param>
    /// <param name="right">the right hand of the == operator</param>
    /// <returns><c>true</c> if the values are equal else <c>false</c></returns>
    public static bool operator ==(System.Ulid left, DeletedTransactionId right)
        => right.Value.Equals(left);
    
    /// <summary>
    /// Returns the value inequality of the underlying type.
    /// </summary>
    /// <param name="left">the left hand of the == operator</param>
    /// <param name="right">the right hand of the == operator</param>
    /// <returns><c>true</c> if the values are not equal</returns>
    public static bool operator !=(System.Ulid left, DeletedTransactionId right)
        => !(left == right);
    
    /// <summary>
    /// Returns the value inequality of the underlying type.
    /// </summary>
    /// <param name="left">the left hand of the == operator</param>
    /// <param name="right">the right hand of the == operator</param>
    /// <returns><c>true</c> if the values are not equal</returns>
    public static bool operator !=(DeletedTransactionId left, System.Ulid right)
        => !(left == right);

    public int CompareTo(DeletedTransactionId other)
        => Value.CompareTo(other.Value);

    public int CompareTo(object other)
    {
        if (other is null)
        {
            return 1;
        }
        
        if (other is not DeletedTransactionId inst)
        {
            ThrowHelper.ThrowArgumentException("Cannot compare to object as it is not of type DeletedTransactionId", nameof(other));
#pragma warning disable CS8763 // Cannot be reached
            return default;
#pragma warning restore CS8763
        }
        return CompareTo(inst);
    }

    public static bool TryParse(string base32, [NotNullWhen(true)] out DeletedTransactionId result)
    {
        if (!System.Ulid.TryParse(base32, out var res))
        {
            result = default;
            return false;
        }

        result = new DeletedTransactionId(res);
        return true;
    }

    public static bool TryParse(System.ReadOnlySpan<char> base32, [NotNullWhen(true)] out DeletedTransactionId result)
    {
        if (!System.Ulid.TryParse(base32, out var res))
        {
            result = default;
            return false;
        }

        result = new DeletedTransactionId(res);
        return true;
    }

    public static bool TryParse(System.ReadOnlySpan<byte> base32, [NotNullWhen(true)] out DeletedTransactionId result)
    {
        if (!System.Ulid.TryParse(base32, out var res))
        {
            result = default;
            return false;
        }

        result = new DeletedTransactionId(res);
        return true;
    }

    public static bool TryParse(string? s, IFormatProvider? provider, [NotNullWhen(true)] out DeletedTransactionId result)
    {
        if (!System.Ulid.TryParse(s, provider, out var res))
        {
            result = default;
            return false;
        }

        result = new DeletedTransactionId(res);
        return true;
    }

    public static bool TryParse(global::System.ReadOnlySpan<char> s, IFormatProvider? provider, [NotNullWhen(true)] out DeletedTransactionId result)
    {
        if (!System.Ulid.TryParse(s, provider, out var res))
        {
            result = default;
            return false;
        }

        result = new DeletedTransactionId(res);
        return true;
    }

    public static DeletedTransactionId Parse(string base32)
        => From(System.Ulid.Parse(base32));

    public static DeletedTransactionId Parse(System.ReadOnlySpan<char> base32)
        => From(System.Ulid.Parse(base32));

    public static DeletedTransactionId Parse(System.ReadOnlySpan<byte> base32)
        => From(System.Ulid.Parse(base32));
    
    public static DeletedTransactionId Parse(string s, IFormatProvider? provider)
        => From(System.Ulid.Parse(s, provider));

    public static DeletedTransactionId Parse(global::System.ReadOnlySpan<char> s, IFormatProvider? provider)
        => From(System.Ulid.Parse(s, provider));
    
    public string ToString([System.Diagnostics.CodeAnalysis.StringSyntax(global::System.Diagnostics.CodeAnalysis.StringSyntaxAttribute.NumericFormat)] string format,
            [global::System.Diagnostics.CodeAnalysis.StringSyntax(global::System.Diagnostics.CodeAnalysis.StringSyntaxAttribute.NumericFormat)] IFormatProvider? formatProvider)
    {
        return IsInitialized() ? Value.ToString(format, formatProvider) : "[UNINITIALIZED]";
    }

    public bool TryFormat(System.Span<char> destination, out int charsWritten,
        [global::System.Diagnostics.CodeAnalysis.StringSyntax(global::System.Diagnostics.CodeAnalysis.StringSyntaxAttribute.NumericFormat)] System.ReadOnlySpan<char> format,
        IFormatProvider? provider)
    {
        charsWritten = 0;

        return !IsInitialized() || Value.TryFormat(destination, out charsWritten, format, provider);
    }

    public bool TryFormat(Span<byte> destination, out int bytesWritten,
        [global::System.Diagnostics.CodeAnalysis.StringSyntax(global::System.Diagnostics.CodeAnalysis.StringSyntaxAttribute.NumericFormat)] ReadOnlySpan<char> format, IFormatProvider? provider)
    {
        bytesWritten = 0;

        return !IsInitialized() || Value.TryFormat(destination, out bytesWritten, format, provider);
    }
    
    /// <summary>
    /// Returns the hash code of the underlying value.
    /// </summary>
    /// <returns>An <see cref="int"/> representing the hash code</returns>
    public override int GetHashCode()
    {
        return EqualityComparer<System.Ulid>.Default.GetHashCode(Value);
    }
    
    /// <summary>
    /// Returns a string representation of the value object.
    /// </summary>
    /// <returns>The value object as a string.</returns>
    public override string ToString()
    {
        return IsInitialized() ? Value.ToString() ?? "" : "[UNINITIALIZED]";
    }

    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private void EnsureInitialized()
    {
        if (!IsInitialized())
        {
            ThrowHelper.ThrowWhenNotInitialized();
        }
    }

    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage, global::System.CodeDom.Compiler.GeneratedCode("Vogen", "8.0.0.0")]
    public class DeletedTransactionIdSystemTextJsonConverter : System.Text.Json.Serialization.JsonConverter<DeletedTransactionId>
    {
        public override DeletedTransactionId Read(ref System.Text.Json.Utf8JsonReader reader, System.Type typeToConvert, System.Text.Json.JsonSerializerOptions options)
        {
            var val = global::System.Text.Json.JsonSerializer.Deserialize<System.Ulid>(ref reader, options);
            return DeserializeJson(val);
        }

        public override void Write(System.Text.Json.Utf8JsonWriter writer, DeletedTransactionId value, System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Value, options);
        }

        public override DeletedTransactionId ReadAsPropertyName(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var val = System.Ulid.Parse(reader.GetString()!);
            return DeserializeJson(val);
        }

        public override void WriteAsPropertyName(Utf8JsonWriter writer, DeletedTransactionId value,
            JsonSerializerOptions options)
        {
            writer.WritePropertyName(value.Value.ToString());
        }

        [global::System.Diagnostics.CodeAnalysis.DoesNotReturn]
        private static void ThrowJsonExceptionWhenValidationFails(global::Vogen.Validation validation)
        {
            var exception = ThrowHelper.CreateValidationException(validation);
            throw new System.Text.Json.JsonException(message: null, exception);
        }

        private static DeletedTransactionId DeserializeJson(global::System.Ulid value)
        {
            return new DeletedTransactionId(value);
        }
    }

    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage, global::System.CodeDom.Compiler.GeneratedCode("Vogen", "8.0.0.0")]
    private class DeletedTransactionIdTypeConverter : System.ComponentModel.TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext? context, Type sourceType)
            => sourceType == typeof(System.Ulid);

        public override object ConvertFrom(ITypeDescriptorContext? context, global::System.Globalization.CultureInfo? culture, object value)
        {
            return DeletedTransactionId.__Deserialize((System.Ulid)value);
        }

        public override bool CanConvertTo(ITypeDescriptorContext? context, Type? sourceType)
           => sourceType == typeof(System.Ulid);

        public override object? ConvertTo(ITypeDescriptorContext? context, global::System.Globalization.CultureInfo? culture, object? value, Type destinationType)
        {
            return value is DeletedTransactionId id ? (object?)((System.Ulid)id) : base.ConvertTo(context, culture, value, destinationType);
        }
    }
    
    public class EfCoreValueConverter(global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.ConverterMappingHints? mappingHints = null) : global::Microsoft.EntityFrameworkCore.Storage.ValueConversion.ValueConverter<DeletedTransactionId, string>(vo => global::System.Text.Json.JsonSerializer.Serialize(vo.Value, (JsonSerializerOptions?)null), text => __Deserialize(global::System.Text.Json.JsonSerializer.Deserialize<System.Ulid>(text, (JsonSerializerOptions?)null)), mappingHints)
    {
        public EfCoreValueConverter() : this(null)
        {
        }
    }
    
    public partial class EfCoreValueComparer : global::Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<DeletedTransactionId>
    {
        public EfCoreValueComparer() : base(
            (left, right) => DoCompare(left, right),
            instance => instance.IsInitialized() ? instance.GetHashCode() : 0)
        {
        }
    }
    
    [DebuggerDisplay("UnderlyingType = System.Ulid, Conversions = Default, EfCoreValueConverter", Name = "DeletedTransactionId")]
    internal sealed class DeletedTransactionIdDebugView
    {
        private readonly DeletedTransactionId _t;

        private DeletedTransactionIdDebugView(DeletedTransactionId t)
        {
            _t = t;
        }

        public bool IsInitialized => _t.IsInitialized();

        public string UnderlyingType => "System.Ulid";

        public string Conversions => "Default, EfCoreValueConverter";
    }

    private static class ThrowHelper
    {
        [global::System.Diagnostics.CodeAnalysis.DoesNotReturn]
        internal static void ThrowInvalidOperationException(string message)
        {
            throw new global::System.InvalidOperationException(message);
        }
        
        [global::System.Diagnostics.CodeAnalysis.DoesNotReturn]
        internal static void ThrowArgumentException(string message, string? arg)
        {
            throw new global::System.ArgumentException(message, arg);
        }

        [global::System.Diagnostics.CodeAnalysis.DoesNotReturn]
        internal static void ThrowWhenCreatedWithNull()
        {
            throw CreateCannotBeNullException();
        }
        
        [global::System.Diagnostics.CodeAnalysis.DoesNotReturn]
        internal static void ThrowWhenNotInitialized()
        {
            throw CreateValidationException("Use of uninitialized Value Object.");
        }

        [global::System.Diagnostics.CodeAnalysis.DoesNotReturn]
        internal static void ThrowWhenNotInitialized(global::System.Diagnostics.StackTrace? stackTrace)
        {
            throw CreateValidationException("Use of uninitialized Value Object at: " + stackTrace);
        }

        [global::System.Diagnostics.CodeAnalysis.DoesNotReturn]
        internal static void ThrowWhenValidationFails(Validation validation)
        {
            throw CreateValidationException(validation);
        }

        internal static System.Exception CreateValidationException(string message)
            => new ValueObjectValidationException(message);

        internal static System.Exception CreateCannotBeNullException()
            => new ValueObjectValidationException("Cannot create a value object with null.");

        internal static System.Exception CreateValidationException(Validation validation)
        {
            var exception = CreateValidationException(validation.ErrorMessage);
            
            if (validation.Data is not null)
            {
                foreach (var keyValuePair in validation.Data)
                {
                    exception.Data[keyValuePair.Key] = keyValuePair.Value;
                }
            }
            
            return exception;
        }
    }
}
