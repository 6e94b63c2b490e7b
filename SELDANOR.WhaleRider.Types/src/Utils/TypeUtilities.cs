using SELDANOR.WhaleRider.Types.Definitions;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.Utils
{
    using SELDANOR.Framework.Common.Types;

    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;

    public static class TypeUtilities
    {
        private sealed class TypeMetadata
        {
            public required HashSet<string> PropertyNames { get; init;}
            public required PropertyInfo[] NumericProperties { get; init;}
            public required Dictionary<string, string> SchemaAliases { get; init;}
        }
        /// <summary>
        /// Cache key for normalized expressions. The type, the exact expression text and the
        /// parameter name all take part in record-struct equality, so "x" and "y" versions of the
        /// same filter are cached apart.
        /// </summary>
        private readonly record struct NormalizeExpressionKey(Type? Type, string Expression, string ParameterName);
        private static readonly ConcurrentDictionary<Type, TypeMetadata> _typeMetadataCache = new();
        private static readonly Regex _identifierRegex = new(@"\b[A-Za-z_][A-Za-z0-9_]*\b", RegexOptions.Compiled);
        private static readonly Regex _enumRegex = new(@"\b([A-Za-z_][A-Za-z0-9_]*)\.([A-Za-z_][A-Za-z0-9_]*)\b", RegexOptions.Compiled);
        private static readonly Regex _dateRegex = new(@"'(\d{4})-(\d{2})-(\d{2})(T(\d{2}):(\d{2}):(\d{2}))?'", RegexOptions.Compiled);
        /// <summary>
        /// Built once, when the class is first used, from the assemblies loaded at that moment. An
        /// assembly whose types cannot be loaded adds nothing. Enum names are matched ignoring
        /// case. When several enums share a name, the sort puts assemblies whose name starts with
        /// "SELDANOR." first (false orders before true), so that enum wins.
        /// </summary>
        private static readonly Dictionary<string, Type> _enumTypeMap = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch { return Array.Empty<Type>(); } }).Where(t => t.IsEnum).GroupBy(t => t.Name, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.OrderBy(t => !t.Assembly.FullName!.StartsWith("SELDANOR.")).First(), StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Entries are never evicted. The Values array stored here is the same instance returned to
        /// every caller with an equal key.
        /// </summary>
        private static readonly ConcurrentDictionary<NormalizeExpressionKey, (string Expression, object[] Values)> _normalizedExpressionCache = new();
        private static readonly  ConcurrentDictionary<Type, IReadOnlyList<MeasurementFieldRecord>> _measurementFieldsCache = new();
        /// <summary>
        /// Represents a measurement field derived from a schema attribute.
        /// </summary>
        /// <remarks>Use 'Name' to access the canonical schema name, 'Description' for optional metadata, and 'Type' for the
        /// reflected CLR type. Instances are immutable after construction.</remarks>
        /// <param name="Name">The canonical schema name of the property, typically obtained from the schema field attribute.</param>
        /// <param name="Description">An optional human-readable description of the field. May be null if no description is available.</param>
        /// <param name="Type">The CLR type of the decorated property. Never null.</param>
        public record MeasurementFieldRecord(string Name, string? Description, Type Type);

        /// <summary>
        /// Converts this <see cref="Interval"/> value to its FMP-compatible interval format.
        /// </summary>
        /// <param name="interval">The interval to convert, as defined by the <see cref="Interval"/> enumeration.</param>
        /// <returns>A string representing the equivalent FMP interval for the specified <see cref="Interval"/> value.</returns>
        /// <exception cref="ArgumentException">Thrown when the specified <paramref name="interval"/> value is not supported.</exception>
        public static string ToFMPInterval(this Interval interval)
        {
            // Only intraday intervals have a mapping. DAY, WEEK, MONTH, TWO_HOURS, THREE_MINUTES
            // and TWO_MINUTES all throw.
            var toRet = string.Empty;
            switch (interval)
            {
                case Interval.FOUR_HOURS:
                    toRet = "4hour";
                    break;
                case Interval.ONE_HOUR:
                    toRet = "1hour";
                    break;
                case Interval.THIRTY_MINUTES:
                    toRet = "30min";
                    break;
                case Interval.FIFTEEN_MINUTES:
                    toRet = "15min";
                    break;
                case Interval.FIVE_MINUTES:
                    toRet = "5min";
                    break;
                case Interval.ONE_MINUTE:
                    toRet = "1min";
                    break;
                default:
                    throw new ArgumentException("Invalid interval");
            }
            return toRet;
        }
        
        /// <summary>
        /// Rounds a date/time down to the start of the specified interval.
        /// </summary>
        /// <param name="inputDateTime">Date/time to round down.</param>
        /// <param name="interval">Interval defining the bucket size (e.g. day, minute).</param>
        /// <returns>Date/time rounded down to the nearest interval boundary.</returns>
        public static DateTime RoundDown(this DateTime inputDateTime, Interval interval)
        {
            switch (interval)
            {
                case Interval.MONTH:
                    // The rebuilt value has DateTimeKind.Unspecified, unlike DAY, which keeps the
                    // input's Kind.
                    return new DateTime(inputDateTime.Year, inputDateTime.Month, 1);

                case Interval.WEEK:
                    // Weeks start on Sunday because DayOfWeek.Sunday is 0. For example, Wednesday
                    // 14:30 becomes the preceding Sunday at 00:00.
                    return inputDateTime.Date.AddDays(-(int)inputDateTime.DayOfWeek);

                case Interval.DAY:
                    return inputDateTime.Date;

                case Interval.FOUR_HOURS:
                    // An input already on a boundary is returned unchanged and keeps its Kind.
                    // Otherwise a new value is built with Kind Unspecified and sub-second parts
                    // dropped. Example: 13:47:10 becomes 12:00:00.
                    if (inputDateTime.Hour % 4 == 0 && inputDateTime.Minute == 0 && inputDateTime.Second == 0 && inputDateTime.Millisecond == 0)
                    {
                        return inputDateTime;
                    }
                    return new DateTime(inputDateTime.Year, inputDateTime.Month, inputDateTime.Day, inputDateTime.Hour / 4 * 4, 0, 0);

                case Interval.TWO_HOURS:
                    if (inputDateTime.Hour % 2 == 0 && inputDateTime.Minute == 0 && inputDateTime.Second == 0 && inputDateTime.Millisecond == 0)
                    {
                        return inputDateTime;
                    }
                    return new DateTime(inputDateTime.Year, inputDateTime.Month, inputDateTime.Day, inputDateTime.Hour / 2 * 2, 0, 0);

                case Interval.ONE_HOUR:
                    if (inputDateTime.Minute == 0 && inputDateTime.Second == 0 && inputDateTime.Millisecond == 0)
                    {
                        return inputDateTime;
                    }
                    return new DateTime(inputDateTime.Year, inputDateTime.Month, inputDateTime.Day, inputDateTime.Hour, 0, 0);

                case Interval.THIRTY_MINUTES:
                    if (inputDateTime.Minute % 30 == 0 && inputDateTime.Second == 0 && inputDateTime.Millisecond == 0)
                    {
                        return inputDateTime;
                    }
                    // Example: 10:44:59 becomes 10:30:00.
                    return new DateTime(inputDateTime.Year, inputDateTime.Month, inputDateTime.Day, inputDateTime.Hour, inputDateTime.Minute / 30 * 30, 0);

                case Interval.FIFTEEN_MINUTES:
                    if (inputDateTime.Minute % 15 ==0 && inputDateTime.Second == 0 && inputDateTime.Millisecond == 0)
                    {
                        return inputDateTime;
                    }
                    return new DateTime(inputDateTime.Year, inputDateTime.Month, inputDateTime.Day, inputDateTime.Hour, inputDateTime.Minute / 15 * 15, 0);

                case Interval.FIVE_MINUTES:
                    if (inputDateTime.Minute % 5 == 0 && inputDateTime.Second == 0 && inputDateTime.Millisecond == 0)
                    {
                        return inputDateTime;
                    }
                    return new DateTime(inputDateTime.Year, inputDateTime.Month, inputDateTime.Day, inputDateTime.Hour, inputDateTime.Minute / 5 * 5, 0);

                case Interval.THREE_MINUTES:
                    if (inputDateTime.Minute % 3 == 0 && inputDateTime.Second == 0 && inputDateTime.Millisecond == 0)
                    {
                        return inputDateTime;
                    }
                    // Three-minute buckets restart at each hour because 60 is a multiple of 3.
                    // Example: 10:58 becomes 10:57.
                    return new DateTime(inputDateTime.Year, inputDateTime.Month, inputDateTime.Day, inputDateTime.Hour, inputDateTime.Minute / 3 * 3, 0);

                case Interval.TWO_MINUTES:
                    if (inputDateTime.Minute % 2 == 0 && inputDateTime.Second == 0 && inputDateTime.Millisecond == 0)
                    {
                        return inputDateTime;
                    }
                    return new DateTime(inputDateTime.Year, inputDateTime.Month, inputDateTime.Day, inputDateTime.Hour, inputDateTime.Minute / 2 * 2, 0);

                case Interval.ONE_MINUTE:
                    if (inputDateTime.Second == 0 && inputDateTime.Millisecond == 0)
                    {
                        return inputDateTime;
                    }
                    return new DateTime(inputDateTime.Year, inputDateTime.Month, inputDateTime.Day, inputDateTime.Hour, inputDateTime.Minute, 0);

                default:
                    throw new ArgumentOutOfRangeException(nameof(interval), interval, null);
            }
        }

        /// <summary>
        /// Rounds a date/time up to the next boundary of the specified interval.
        /// </summary>
        public static DateTime RoundUp(this DateTime inputDateTime, Interval interval)
        {
            // An input already on a boundary still moves forward one full interval. For example,
            // with FOUR_HOURS, 12:00 becomes 16:00, not 12:00.
            return inputDateTime.RoundDown(interval).AddInterval(interval, 1);
        }

        /// <summary>
        /// Converts an <see cref="Interval"/> value into its corresponding <see cref="TimeSpan"/> duration.
        /// </summary>
        /// <param name="interval">The interval to convert.</param>
        /// <returns>A <see cref="TimeSpan"/> representing the length of the specified interval.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when an unsupported interval value is provided.</exception>
        public static TimeSpan ToTimeSpan(this Interval interval)
        {
            switch (interval)
            {
                case Interval.MONTH:
                    // This is a fixed 30 days, while AddInterval uses calendar months. For
                    // example, stepping one month from January 31 with AddMonths gives the last
                    // day of February, not 30 days later.
                    return TimeSpan.FromDays(30); // Approximate, as a month varies in days

                case Interval.WEEK:
                    return TimeSpan.FromDays(7);

                case Interval.DAY:
                    return TimeSpan.FromDays(1);

                case Interval.FOUR_HOURS:
                    return TimeSpan.FromHours(4);

                case Interval.TWO_HOURS:
                    return TimeSpan.FromHours(2);

                case Interval.ONE_HOUR:
                    return TimeSpan.FromHours(1);

                case Interval.THIRTY_MINUTES:
                    return TimeSpan.FromMinutes(30);

                case Interval.FIFTEEN_MINUTES:
                    return TimeSpan.FromMinutes(15);

                case Interval.FIVE_MINUTES:
                    return TimeSpan.FromMinutes(5);

                case Interval.THREE_MINUTES:
                    return TimeSpan.FromMinutes(3);

                case Interval.TWO_MINUTES:
                    return TimeSpan.FromMinutes(2);

                case Interval.ONE_MINUTE:
                    return TimeSpan.FromMinutes(1);

                default:
                    throw new ArgumentOutOfRangeException(nameof(interval), interval, null);
            }
        }

        /// <summary>
        /// Adds a specified number of interval units to the current <see cref="DateTime"/> instance.
        /// </summary>
        /// <param name="inputDateTime">The <see cref="DateTime"/> value to which the interval is added.</param>
        /// <param name="interval">The <see cref="Interval"/> specifying the unit of time to add.</param>
        /// <param name="quantity">The number of interval units to add. Defaults to 1.</param>
        /// <returns>A <see cref="DateTime"/> whose value is the result of adding the specified interval and quantity to the
        /// current <paramref name="inputDateTime"/> instance.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the specified interval is not supported.</exception>
        public static DateTime AddInterval(this DateTime inputDateTime, Interval interval, int quantity = 1)
        {
            switch (interval)
            {
                case Interval.MONTH:
                    return inputDateTime.AddMonths(quantity);

                case Interval.WEEK:
                    // The multiplication is done in int before conversion, so a very large
                    // quantity can overflow.
                    return inputDateTime.AddDays(7 * quantity);

                case Interval.DAY:
                    return inputDateTime.AddDays(quantity);

                case Interval.FOUR_HOURS:
                    return inputDateTime.AddHours(4 * quantity);

                case Interval.TWO_HOURS:
                    return inputDateTime.AddHours(2 * quantity);

                case Interval.ONE_HOUR:
                    return inputDateTime.AddHours(quantity);

                case Interval.THIRTY_MINUTES:
                    return inputDateTime.AddMinutes(30 * quantity);

                case Interval.FIFTEEN_MINUTES:
                    return inputDateTime.AddMinutes(15 * quantity);

                case Interval.FIVE_MINUTES:
                    return inputDateTime.AddMinutes(5 * quantity);

                case Interval.THREE_MINUTES:
                    return inputDateTime.AddMinutes(3 * quantity);

                case Interval.TWO_MINUTES:
                    return inputDateTime.AddMinutes(2 * quantity);

                case Interval.ONE_MINUTE:
                    return inputDateTime.AddMinutes(quantity);

                default:
                    throw new ArgumentOutOfRangeException(nameof(interval), interval, null);
            }
        }

        /// <summary>
        /// Attempts to parse a duration literal such as <c>2D</c>, <c>12H</c>, or <c>30M</c>
        /// into a <see cref="TimeSpan"/>.
        /// </summary>
        /// <remarks>
        /// Supported duration formats:
        /// <list type="bullet">
        /// <item><description><c>D</c> – Days (e.g. <c>2D</c> = 2 days)</description></item>
        /// <item><description><c>H</c> – Hours (e.g. <c>12H</c> = 12 hours)</description></item>
        /// <item><description><c>M</c> – Minutes (e.g. <c>30M</c> = 30 minutes)</description></item>
        /// </list>
        ///
        /// Parsing is case-insensitive.
        /// </remarks>
        /// <param name="raw">The raw duration literal.</param>
        /// <param name="value">
        /// When the method returns, contains the parsed <see cref="TimeSpan"/>
        /// if the parse succeeded; otherwise <see cref="TimeSpan.Zero"/>.
        /// </param>
        /// <returns>
        /// <c>true</c> if parsing succeeded; otherwise <c>false</c>.
        /// </returns>
        public static bool TryParseDuration(string raw, out TimeSpan value)
        {
            value = default;

            if (string.IsNullOrWhiteSpace(raw))
                return false;

            // After upper-casing, "30m" and "30M" both mean minutes. The last character is always
            // the unit.
            raw = raw.Trim().ToUpperInvariant();

            if (raw.Length < 2)
                return false;

            var unit = raw[^1];

            // NumberStyles.Integer allows surrounding whitespace and a leading sign, so " +5D"
            // parses. Negative amounts, and days or hours beyond what a TimeSpan holds, are
            // rejected below.
            if (!int.TryParse(
                raw[..^1],
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out var amount))
            {
                return false;
            }

            if (amount < 0 ||
                (unit == 'D' && amount > TimeSpan.MaxValue.TotalDays) ||
                (unit == 'H' && amount > TimeSpan.MaxValue.TotalHours))
                return false;

            // Example: "2D" gives 2 days, and "90M" gives 1 hour 30 minutes.
            value = unit switch
            {
                'D' => TimeSpan.FromDays(amount),
                'H' => TimeSpan.FromHours(amount),
                'M' => TimeSpan.FromMinutes(amount),
                _ => default
            };

            return unit is 'D' or 'H' or 'M';
        }

        /// <summary>
        /// Parses a duration literal such as <c>2D</c>, <c>12H</c>, or <c>30M</c>.
        /// </summary>
        /// <param name="raw">The raw duration literal.</param>
        /// <returns>The parsed <see cref="TimeSpan"/>.</returns>
        /// <exception cref="FormatException">
        /// Thrown when the literal format is invalid.
        /// </exception>
        public static TimeSpan ParseDuration(string raw)
        {
            if (!TryParseDuration(raw, out var result))
            {
                throw new FormatException(
                    $"Invalid duration literal '{raw}'. Expected format like '2D', '12H', '30M'.");
            }

            return result;
        }

        /// <summary>
        /// Attempts to parse a UTC timestamp literal into a <see cref="DateTimeOffset"/>.
        ///
        /// Supported formats:
        /// <list type="bullet">
        /// <item><description><c>yyyy-MM-dd</c></description></item>
        /// <item><description><c>yyyy-MM-ddTHH:mm:ss</c></description></item>
        /// <item><description><c>yyyy-MM-ddTHH:mm:ssZ</c></description></item>
        /// <item><description><c>yyyy-MM-ddTHH:mm:ss.FFF</c></description></item>
        /// <item><description><c>yyyy-MM-ddTHH:mm:ss.FFFZ</c></description></item>
        /// </list>
        ///
        /// All resulting values are normalized to UTC.
        /// </summary>
        /// <param name="raw">The raw timestamp literal.</param>
        /// <param name="value">
        /// When the method returns, contains the parsed UTC value
        /// if successful; otherwise <c>default</c>.
        /// </param>
        /// <returns>
        /// <c>true</c> if parsing succeeded; otherwise <c>false</c>.
        /// </returns>
        public static bool TryParseTime(string raw, out DateTimeOffset value)
        {
            value = default;

            if (string.IsNullOrWhiteSpace(raw))
                return false;

            raw = raw.Trim();

            string[] formats =
            [
                "yyyy-MM-dd",
                "yyyy-MM-ddTHH:mm:ss",
                "yyyy-MM-ddTHH:mm:ssZ",
                "yyyy-MM-ddTHH:mm:ss.FFF",
                "yyyy-MM-ddTHH:mm:ss.FFFZ"
            ];

            // Text without an offset is taken as UTC, and AdjustToUniversal makes Offset zero in
            // every case. "FFF" allows from zero to three fraction digits.
            return DateTimeOffset.TryParseExact(
                raw,
                formats,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                out value);
        }

        /// <summary>
        /// Parses a UTC timestamp literal into a <see cref="DateTimeOffset"/>.
        /// </summary>
        /// <param name="raw">The raw timestamp literal.</param>
        /// <returns>The parsed UTC <see cref="DateTimeOffset"/>.</returns>
        /// <exception cref="FormatException">
        /// Thrown when the literal format is invalid.
        /// </exception>
        public static DateTimeOffset ParseTime(string raw)
        {
            if (!TryParseTime(raw, out var result))
            {
                throw new FormatException(
                    $"Invalid time literal '{raw}'. Expected ISO-8601 UTC timestamp.");
            }

            return result;
        }

        private static TypeMetadata GetTypeMetadata(Type type)
        {
            // GetOrAdd may run the factory more than once under contention, but only one result is
            // kept.
            return _typeMetadataCache.GetOrAdd(type, t =>
            {
                var properties = t.GetProperties();

                return new TypeMetadata
                {
                    PropertyNames = properties
                        .Select(x => x.Name)
                        .ToHashSet(StringComparer.OrdinalIgnoreCase),
                    NumericProperties = properties
                        .Where(IsNumericProperty)
                        .OrderByDescending(x => x.Name.Length)
                        .ToArray(),
                    SchemaAliases = properties
                        .Select(x => new
                        {
                            Property = x,
                            SchemaField = x.GetCustomAttribute<SchemaFieldAttribute>()
                        })
                        .Where(x => x.SchemaField != null && !string.IsNullOrWhiteSpace(x.SchemaField.Name))
                        .ToDictionary(
                            x => x.SchemaField!.Name,
                            x => x.Property.Name,
                            StringComparer.OrdinalIgnoreCase)
                };
            });
        }

        /// <summary>
        /// Normalizes an infix filter expression without resolving properties against a type,
        /// rewriting enum literals, logical operators, boolean literals and date literals.
        /// </summary>
        /// <param name="expression">The raw infix expression.</param>
        /// <returns>
        /// A normalized expression string safe for lambda construction
        /// and <c>AsQueryable()</c> translation.
        /// </returns>
        public static (string Expression, object[] Values) NormalizeExpression(string expression)
        {
            // The type is null here, so the steps that use the parameter name never run and
            // passing null for it is harmless.
            return NormalizeExpression(null, expression, null!);
        }

        /// <summary>
        /// Normalizes an infix filter expression into a lambda-compatible form,
        /// optionally emitting an inline array of literal values.
        /// </summary>
        /// <param name="type">The runtime CLR type used to resolve property names.</param>
        /// <param name="expression">The raw infix expression.</param>
        /// <param name="parameterName">The lambda parameter name (default: "x").</param>
        /// <returns>
        /// A normalized expression string safe for lambda construction and the
        /// extracted literal values.
        /// </returns>
        public static (string Expression, object[] Values) NormalizeExpression(
            Type? type,
            string expression,
            string parameterName = "x")
        {
            // Null, empty or whitespace input is returned as is, with no values, and is not
            // cached.
            if (string.IsNullOrWhiteSpace(expression))
                return (expression, Array.Empty<object>());

            var cacheKey = new NormalizeExpressionKey(type, expression, parameterName);

            return _normalizedExpressionCache.GetOrAdd(
                cacheKey,
                static key => NormalizeExpressionCore(key.Type, key.Expression, key.ParameterName));
        }

        private static (string Expression, object[] Values) NormalizeExpressionCore(
            Type? type,
            string expression,
            string parameterName = "x")
        {
            // The order of these steps matters. Enums must become "@n" first so that their type
            // and member names are not later taken as properties. Schema aliases must become
            // property names before prefixing so the aliases get prefixed too. Numeric promotion
            // runs last so it wraps the already-prefixed "x.Prop" as a whole.
            var result = expression;

            // STEP 1 — Inline enum rewriting
            var enumResult = RewriteEnumsInline(result);
            result = enumResult.Expression;

            // STEP 2 — Semantic schema field rewriting
            if (type != null)
                result = RewriteSchemaFields(type, result);

            // STEP 3 — Prefix remaining bare properties with the lambda parameter
            if (type != null)
                result = PrefixProperties(type, result, parameterName);

            // STEP 4 — Logical operators
            result = NormalizeLogicalOperators(result);

            // STEP 5 — Boolean literals
            result = NormalizeBooleanLiterals(result);

            // STEP 6 — Date literals
            result = RewriteDateTimeLiterals(result);

            // STEP 7 — Promote numeric properties to double safely
            if (type != null)
                result = PromoteNumericProperties(type, result);

            // Values comes only from step 1. The later steps add no placeholders.
            return (result, enumResult.Values);
        }

        private static string PrefixProperties(
            Type type,
            string expression,
            string parameterName)
        {
            // First rewrite schema fields semantically, then prefix remaining bare properties.
            var semanticResult = RewriteSchemaFields(type, expression);

            var knownProperties = GetTypeMetadata(type).PropertyNames;

            // Only identifiers that are properties of the type get the prefix. For example, with
            // parameter "x", "Close > 5" becomes "x.Close > 5". Tokens equal to the parameter
            // name, and tokens next to a '.', are kept.
            return _identifierRegex.Replace(semanticResult, match =>
            {
                var token = match.Value;
                var startIndex = match.Index;
                var endIndex = startIndex + token.Length;

                // This checks neighbours in the original expression, while the match positions
                // come from semanticResult.
                var isQualified =
                    (startIndex > 0 && expression[startIndex - 1] == '.') ||
                    (endIndex < expression.Length && expression[endIndex] == '.');

                if (isQualified)
                    return token;

                if (token.Equals(parameterName, StringComparison.OrdinalIgnoreCase))
                    return token;

                if (!knownProperties.Contains(token))
                    return token;

                return $"{parameterName}.{token}";
            });
        }

        private static string NormalizeLogicalOperators(string expression)
        {
            // Word boundaries keep identifiers such as "ANDROID" or "ORDER" intact. Matching
            // ignores case, so "and" and "Or" are converted too.
            expression = Regex.Replace(expression, @"\bAND\b", "&&", RegexOptions.IgnoreCase);
            expression = Regex.Replace(expression, @"\bOR\b", "||", RegexOptions.IgnoreCase);
            // NOT becomes a prefix "!", so "NOT x.Flag" becomes "! x.Flag".
            expression = Regex.Replace(expression, @"\bNOT\b", "!", RegexOptions.IgnoreCase);

            return expression;
        }

        private static string NormalizeBooleanLiterals(string expression)
        {
            expression = Regex.Replace(expression, @"\bTRUE\b", "true", RegexOptions.IgnoreCase);
            expression = Regex.Replace(expression, @"\bFALSE\b", "false", RegexOptions.IgnoreCase);

            return expression;
        }

        private static string RewriteDateTimeLiterals(string expression)
        {
            // Only quoted literals with exactly this shape are rewritten. A fractional second or a
            // trailing 'Z' inside the quotes does not match, and the literal is left unchanged.
            return _dateRegex.Replace(expression, match =>
            {
                var year = int.Parse(match.Groups[1].Value);
                var month = int.Parse(match.Groups[2].Value);
                var day = int.Parse(match.Groups[3].Value);

                // Group 5 exists only when the "THH:mm:ss" part is present. Without it, a
                // date-only constructor is emitted: '2020-01-31' becomes DateTime(2020,1,31).
                if (!match.Groups[5].Success)
                    return $"DateTime({year},{month},{day})";

                var hour = int.Parse(match.Groups[5].Value);
                var minute = int.Parse(match.Groups[6].Value);
                var second = int.Parse(match.Groups[7].Value);

                return $"DateTime({year},{month},{day},{hour},{minute},{second})";
            });
        }

        private static string PromoteNumericProperties(Type type, string expression)
        {
            var numericProperties = GetTypeMetadata(type).NumericProperties;

            // Properties arrive longest name first, as sorted in GetTypeMetadata. Each pass
            // rewrites the whole string.
            foreach (var prop in numericProperties)
            {
                var identifierPattern = $@"(?<![\w])((?:\w+\.)?{Regex.Escape(prop.Name)})\b";

                expression = Regex.Replace(
                    expression,
                    identifierPattern,
                    match =>
                    {
                        var identifier = match.Groups[1].Value;

                        // This test reads the text as it stood before this pass, so an identifier
                        // wrapped by an earlier pass is not wrapped again.
                        if (IsAlreadyInsideToDouble(expression, match.Index))
                            return identifier;

                        return $"System.Convert.ToDouble({identifier})";
                    });
            }

            return expression;
        }

        private static (string Expression, object[] Values) RewriteEnumsInline(string expression)
        {
            var values = new List<object>();
            int index = 0;

            var result = _enumRegex.Replace(expression, match =>
            {
                var typeName = match.Groups[1].Value;
                var memberName = match.Groups[2].Value;

                // Unknown type names are left as written, so property paths like "x.Close" pass
                // through untouched.
                if (!_enumTypeMap.TryGetValue(typeName, out var enumType))
                    return match.Value;

                // Resolve member name through the canonical enum resolver
                var rawValue = EnumResolver.FromExternalString(memberName, enumType);
                // Members the resolver cannot map are also left as written and take no placeholder
                // index.
                if (rawValue is null)
                    return match.Value;

                var enumValue = Enum.ToObject(enumType, rawValue);
                values.Add(enumValue);

                // Placeholders are numbered only for rewritten matches, in left-to-right order, so
                // "@n" always indexes Values[n]. For example, "Side.Buy AND Kind.Foo" with both
                // resolved gives "@0 AND @1".
                return $"@{index++}";
            });

            return (result, values.ToArray());
        }

        /// <summary>
        /// Rewrites semantic schema tokens in expressions into canonical lambda property names.
        /// This operates before alias/bareword normalization so expressions can reference
        /// contract-style names such as <c>market_cap</c> or <c>closing_price</c> directly.
        /// </summary>
        private static string RewriteSchemaFields(Type type, string expression)
        {
            var aliases = GetSchemaFieldToPropertyMap(type);

            return _identifierRegex.Replace(expression, match =>
            {
                var token = match.Value;
                // Schema names are looked up ignoring case, and every occurrence is replaced,
                // including qualified ones.
                return aliases.TryGetValue(token, out var propertyName) ? propertyName : token;
            });
        }

        private static Dictionary<string, string> GetSchemaFieldToPropertyMap(Type type)
        {
            return GetTypeMetadata(type).SchemaAliases;
        }

        private static bool IsNumericProperty(PropertyInfo prop)
        {
            // GetUnderlyingType returns null for a type that is not Nullable<T>, so only nullable
            // numeric properties count here.
            var propType = Nullable.GetUnderlyingType(prop.PropertyType);

            if (propType == null)
                return false;

            return propType == typeof(byte)
                || propType == typeof(short)
                || propType == typeof(int)
                || propType == typeof(long)
                || propType == typeof(float)
                || propType == typeof(double)
                || propType == typeof(decimal);
        }

        private static bool IsAlreadyInsideToDouble(
            string expression,
            int tokenStartIndex)
        {
            var lookBehind = expression
                .Substring(0, tokenStartIndex)
                .TrimEnd();

            return lookBehind.EndsWith(
                       "Convert.ToDouble(",
                       StringComparison.Ordinal)
                   || lookBehind.EndsWith(
                       "System.Convert.ToDouble(",
                       StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns the measurement fields (properties with SchemaFieldAttribute) that are suitable for measurement and calculation operations,
        /// as defined by the schema attributes. The returned collection is cached per type for performance.
        /// </summary>
        /// <remarks>The collection includes all properties that have a SchemaFieldAttribute applied, as these are considered valid
        /// measurement fields. The result is read-only and cached for repeated calls with the same type.</remarks>
        /// <param name="dataDomain">The data domain of the data type.</param>
        /// <returns>A read-only list of <see cref="MeasurementFieldRecord"/> objects representing measurement fields. The list is
        /// empty if the specified type has no properties with SchemaFieldAttribute.</returns>
        public static IReadOnlyList<MeasurementFieldRecord> GetMeasurementFields(this DataDomain dataDomain)
        {
            Type type = dataDomain.GetDomainType();
            // Results are cached per CLR type. Unlike SchemaAliases, properties whose attribute
            // name is blank are still listed. Properties appear in reflection order.
            return _measurementFieldsCache.GetOrAdd(type, static t =>
                t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Select(p => new
                    {
                        Prop = p,
                        SchemaField = p.GetCustomAttribute<SchemaFieldAttribute>(),
                        Description = p.GetCustomAttribute<System.ComponentModel.DescriptionAttribute>()?.Description
                    })
                    .Where(x => x.SchemaField != null)   // only real schema fields
                    .Select(x =>
                    {
                        var name = x.SchemaField!.Name;  // canonical schema name
                        // This is the declared type, so nullable wrappers are kept, for example
                        // int?.
                        var type = x.Prop.PropertyType;

                        return new MeasurementFieldRecord(name, x.Description, type);
                    })
                    .ToList()
            );
        }

        /// <summary>
        /// Maps CLR types to their corresponding <see cref="DataDomain"/> values
        /// for all known event and view models.
        /// </summary>
        private static readonly Dictionary<Type, DataDomain> _TypeDomainMap = new()
        {
            // Market data
            { typeof(RunTime.CandleStickEventDto), DataDomain.CANDLE },

            // Financial statements
            { typeof(RunTime.IncomeEventDto), DataDomain.INCOME },
            { typeof(RunTime.BalanceSheetEventDto), DataDomain.BALANCE_SHEET },
            { typeof(RunTime.CashFlowEventDto), DataDomain.CASH_FLOW },

            // Corporate actions
            { typeof(RunTime.DividendEventDto), DataDomain.DIVIDEND },
            { typeof(RunTime.SplitEventDto), DataDomain.SPLIT },

            // Metrics
            { typeof(RunTime.RatioEventDto), DataDomain.RATIO },
            { typeof(RunTime.SectorPERatioEventDto), DataDomain.SECTOR_PE },

            // Ownership / trading
            { typeof(RunTime.InsiderTradingEventDto), DataDomain.INSIDERS },
            { typeof(RunTime.ConsolidatedShortEventDto), DataDomain.CONSOLIDATED_SHORT },
            { typeof(RunTime.DailyShortEventDto), DataDomain.DAILY_SHORT },
            { typeof(RunTime.CongressTradingEventDto), DataDomain.CONGRESS },

            // Market statistics
            { typeof(RunTime.MarketCapEventDto), DataDomain.MARKET_CAP },
            { typeof(RunTime.EconomyEventDto), DataDomain.ECONOMY },

            // Calendar
            { typeof(RunTime.CalendarReportEventDto), DataDomain.CALENDAR_REPORT },

            // Structural
            { typeof(RunTime.DelistEventDto), DataDomain.DELIST },

            // Portfolio
            { typeof(Backtest.PositionDto), DataDomain.POSITION },
            
            // Index
            { typeof(RunTime.IndexEventDto), DataDomain.INDEX }
        };

        /// <summary>
        /// This is the inverse of _TypeDomainMap. If two types were mapped to the same domain,
        /// ToDictionary would throw during type initialization. It must be declared after
        /// _TypeDomainMap, because static fields initialize in textual order.
        /// </summary>
        private static readonly Dictionary<DataDomain, Type> _DomainTypeMap = 
            _TypeDomainMap.ToDictionary(kv => kv.Value, kv => kv.Key);
        
        /// <summary>
        /// Gets the <see cref="DataDomain"/> corresponding to the specified CLR type.
        /// </summary>
        public static DataDomain GetTypeDomain(Type t)
        {
            // Only exact types are matched. Derived types or open generics throw.
            if (_TypeDomainMap.TryGetValue(t, out var domain))
                return domain;

            throw new ArgumentException($"Unsupported type: {t.Name}");
        }

        /// <summary>
        /// Gets the <see cref="DataDomain"/> for the specified generic type.
        /// </summary>
        public static DataDomain GetTypeDomain<T>()
        {
            return GetTypeDomain(typeof(T));
        }

        public static Type GetDomainType(this DataDomain domain)
        {
            if (_DomainTypeMap.TryGetValue(domain, out var type))
                return type;

            throw new ArgumentException($"Unsupported domain: {domain}");
        }

        /// <summary>
        /// Converts a PascalCase name to camelCase.
        /// </summary>
        /// <param name="name">The name to convert.</param>
        /// <returns>The camelCase representation.</returns>
        public static string ToCamel(string name)
        {
            if (string.IsNullOrEmpty(name)) return name;
            // Only the first character changes. For example, "URLPath" becomes "uRLPath".
            return name.Length == 1
                ? char.ToLowerInvariant(name[0]).ToString()
                : char.IsLower(name[0]) ? name : char.ToLowerInvariant(name[0]) + name[1..];
        }

        /// <summary>
        /// Converts a PascalCase name to kebab-case.
        /// </summary>
        /// <param name="name">The name to convert.</param>
        /// <returns>The kebab-case representation.</returns>
        public static string ToKebabCase(string name)
        {
            // Every upper-case letter after the first starts a new segment. For example,
            // "ClosePrice" becomes "close-price" and "URL" becomes "u-r-l". Null input throws.
            return string.Concat(name.Select((c, i) =>
                i > 0 && char.IsUpper(c) ? "-" + char.ToLowerInvariant(c) : char.ToLowerInvariant(c).ToString()));
        }

        /// <summary>
        /// Converts a PascalCase name to snake_case.
        /// </summary>
        /// <param name="name">The name to convert.</param>
        /// <returns>The snake_case representation.</returns>
        public static string ToSnakeCase(string name)
        {
            // For example, "MarketCap" becomes "market_cap", and runs of capitals split per
            // letter.
            return string.Concat(name.Select((c, i) =>
                i > 0 && char.IsUpper(c) ? "_" + char.ToLowerInvariant(c) : char.ToLowerInvariant(c).ToString()));
        }

        /// <summary>
        /// Unwraps nullable, array, or collection types to their underlying element type.
        /// </summary>
        /// <param name="t">The type to unwrap.</param>
        /// <returns>The unwrapped underlying type.</returns>
        public static Type? Unwrap(Type t)
        {
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>))
                return Nullable.GetUnderlyingType(t);

            if (t.IsArray)
                return t.GetElementType();

            // String is excluded because it implements IEnumerable<char>. Only the first generic
            // argument is taken, so Dictionary<string,int> gives string. Non-generic collections
            // are returned as is.
            if (t != typeof(string) && typeof(System.Collections.IEnumerable).IsAssignableFrom(t) && t.IsGenericType)
                return t.GetGenericArguments()[0];

            return t;
        }
    }
}
