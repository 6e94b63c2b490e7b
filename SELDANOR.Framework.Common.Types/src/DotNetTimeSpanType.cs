/*
 * GraphQL scalar named DotNetTimeSpan that carries TimeSpan values as strings. Input may be an ISO
 * 8601 duration or .NET constant-format text. Output always uses the "c" format, which reads back
 * through the .NET path.
 */
using HotChocolate.Language;
using HotChocolate.Types;

using System.Xml;

namespace SELDANOR.Framework.Common.Types;
public sealed class DotNetTimeSpanType : ScalarType<TimeSpan, StringValueNode>
{
    public DotNetTimeSpanType() : base("DotNetTimeSpan", BindingBehavior.Explicit) { }

    protected override TimeSpan ParseLiteral(StringValueNode valueSyntax)
    {
        string value = valueSyntax.Value;

        // ISO 8601 duration format: P[n][Y][M][D][T[n][H][M][S]]
        if (value.StartsWith("P", StringComparison.OrdinalIgnoreCase))
        {
            // For example "P1DT2H" yields one day two hours; a P-prefixed string that XmlConvert
            // rejects is retried by TimeSpan.Parse, which throws if it fails too.
            try { return XmlConvert.ToTimeSpan(value); }
            catch (FormatException) { /* fall through to TimeSpan.Parse */ }
        }

        // .NET format: [-][d.]hh:mm:ss[.fffffff]
        return TimeSpan.Parse(value);
    }

    protected override StringValueNode ParseValue(TimeSpan runtimeValue)
    {
        return new StringValueNode(runtimeValue.ToString("c"));
    }

    public override IValueNode ParseResult(object? resultValue)
    {
        if (resultValue is null)
        {
            return NullValueNode.Default;
        }

        if (resultValue is TimeSpan timeSpan)
        {
            return new StringValueNode(timeSpan.ToString("c"));
        }

        throw new SerializationException(
            "The specified value cannot be serialized by DotNetTimeSpanType.", this);
    }
}
