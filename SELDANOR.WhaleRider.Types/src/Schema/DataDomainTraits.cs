/*
 * Classifies DataDomain values and defines the attributes that annotate schema fields.
 * DataDomainTraits builds its sets once during static initialization: every enum value, four fixed
 * non-instrument domains, the instrument set (every value minus those four), and four continuous
 * domains. SchemaContinuousOnlyAttribute and SchemaInstrumentOnlyAttribute copy those sets into
 * SchemaAllowedDomainsAttribute, so constructing either one runs that initialization first. The
 * other attributes only store the name, kind, flags, precedence or scopes they are given.
 */
using SELDANOR.WhaleRider.Types.Definitions;

namespace SELDANOR.WhaleRider.Types.Schema
{
    public static class DataDomainTraits
    {
        private static readonly HashSet<DataDomain> _all =
            Enum.GetValues<DataDomain>().ToHashSet();

        private static readonly HashSet<DataDomain> _nonInstrument =
        [
            DataDomain.DERIVED,
            DataDomain.ECONOMY,
            DataDomain.SECTOR_PE,
            DataDomain.POSITION
        ];

        /// <summary>
        /// Static initializers run in textual order, so _all and _nonInstrument must stay above
        /// this line. Moved below it, they would still be null when this runs, and the type
        /// initializer would fail. A newly added enum member joins this set automatically unless it
        /// is listed in _nonInstrument.
        /// </summary>
        private static readonly HashSet<DataDomain> _instrument =
            _all.Where(d => !_nonInstrument.Contains(d)).ToHashSet();

        private static readonly HashSet<DataDomain> _continuous =
        [
            DataDomain.CANDLE,
            DataDomain.INDEX,
            DataDomain.DAILY_SHORT,
            DataDomain.MARKET_CAP
        ];

        public static IReadOnlySet<DataDomain> Instrument => _instrument;

        public static IReadOnlySet<DataDomain> Continuous => _continuous;
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public sealed class SchemaFieldAttribute : Attribute
    {
        public string Name { get; }
        public SchemaStructureKind Kind { get; set; }
        public bool IsRequired { get; set; }
        public bool IsExpression { get; }
        public bool IsIdentifier { get; }
        public int Precedence { get; }
        public int ID { get; set; }
        public bool IsNullableRequired { get; set; }
        /// <summary>
        /// With the defaults, a bare attribute is required, neither expression nor identifier, at
        /// precedence int.MaxValue. No constructor sets ID or IsNullableRequired, so they stay 0
        /// and false unless named arguments set them.
        /// </summary>
        public SchemaFieldAttribute(string name, SchemaStructureKind kind, bool isRequired = true,
            bool isExpression = false, bool isIdentifier = false, int precedence = int.MaxValue)
        {
            Name = name;
            Kind = kind;
            Precedence = precedence;
            IsRequired = isRequired;
            IsExpression = isExpression;
            IsIdentifier = isIdentifier;
        }

        /// <summary>
        /// A field given no kind is a scalar.
        /// </summary>
        public SchemaFieldAttribute(string name, bool required = true)
            : this(name, SchemaStructureKind.SCALAR, required)
        {
        }

        /// <summary>
        /// Maps order to Precedence and expressionValue to IsExpression, and always passes false
        /// for isIdentifier. For example, ("X", SCALAR, false, 5) gives Precedence 5 and IsRequired
        /// false.
        /// </summary>
        public SchemaFieldAttribute(string name, SchemaStructureKind kind, bool required, int order,
            bool expressionValue = false)
            : this(name, kind, required, expressionValue, false, order)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class SchemaScopeAttribute : Attribute
    {
        public IReadOnlyList<string> Scopes { get; }

        public SchemaScopeAttribute(params string[] scopes)
        {
            // A caller that passes null explicitly gets an empty list instead of null. With no
            // arguments, the params array is already empty.
            Scopes = scopes ?? Array.Empty<string>();
        }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class SchemaVariantAttribute : Attribute
    {
        public string Name { get; }

        public SchemaVariantAttribute(string name)
        {
            Name = name;
        }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class SchemaDiscriminatorAttribute : Attribute
    {
        public string Name { get; }

        public SchemaDiscriminatorAttribute(string name)
        {
            Name = name;
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public sealed class FieldPrecedenceAttribute : Attribute
    {
        public int Precedence { get; }

        public FieldPrecedenceAttribute(int precedence)
        {
            Precedence = precedence;
        }
    }

    /// <summary>
    /// Left unsealed: the two attributes below derive from it and pass fixed domain lists. The
    /// array it receives is stored as Domains.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class SchemaAllowedDomainsAttribute : Attribute
    {
        public IReadOnlyCollection<DataDomain> Domains { get; }

        public SchemaAllowedDomainsAttribute(params DataDomain[] domains)
        {
            Domains = domains;
        }
    }

    // continuous only attribute: Candle, Index, DailyShort, MarketCap
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class SchemaContinuousOnlyAttribute : SchemaAllowedDomainsAttribute
    {
        /// <summary>
        /// ToArray copies the continuous set each time this attribute is constructed, so changes to
        /// that array never reach the shared set in DataDomainTraits.
        /// </summary>
        public SchemaContinuousOnlyAttribute()
            : base(DataDomainTraits.Continuous.ToArray())
        {
        }
    }

    // exclude derivative calculation domains 
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class SchemaInstrumentOnlyAttribute : SchemaAllowedDomainsAttribute
    {
        public SchemaInstrumentOnlyAttribute()
            : base(DataDomainTraits.Instrument.ToArray())
        {
        }
    }
}
