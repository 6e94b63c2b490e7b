/*
 * Tests TypeUtilities and related helpers through concrete inputs and outputs. These cover
 * expression rewriting into Dynamic LINQ syntax, calendar rounding and stepping by Interval, and
 * parsing of duration and time literals. They also cover mapping between data domains and event
 * types, reading schema attributes, name casing, type classification, and the Crypto hash, HMAC
 * and comparison helpers. Where an expression is rewritten, Evaluate compiles the result to
 * confirm it runs against a real DTO.
 */
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Reflection;
using SELDANOR.WhaleRider.Types.Backtest;
using SELDANOR.WhaleRider.Types.Definitions;
using SELDANOR.WhaleRider.Types.Definitions.TradePlan.Configs;
using SELDANOR.WhaleRider.Types.RunTime;
using SELDANOR.WhaleRider.Types.Schema;
using SELDANOR.WhaleRider.Types.Utils;

namespace SELDANOR.WhaleRider.Types.Tests;

public class TypeUtilitiesTests
{
    private static bool Evaluate<T>((string Expression, object[] Values) normalized, T item)
    {
        var x = Expression.Parameter(typeof(T), "x");
        var lambda = DynamicExpressionParser.ParseLambda(new[] { x }, typeof(bool), normalized.Expression, normalized.Values);
        return (bool)lambda.Compile().DynamicInvoke(item)!;
    }

    [Fact]
    public void NormalizeExpressionRewritesEnumsAliasesOperatorsAndNullableNumbers()
    {
        // Properties get the "x." prefix, AND becomes &&, and the enum literal Interval.DAY turns
        // into placeholder @0, with its value returned in Values.
        var candle = TypeUtilities.NormalizeExpression(typeof(CandleStickEventDto), "Close > Open AND Interval.DAY == Interval");
        Assert.Equal("x.Close > x.Open && @0 == x.Interval", candle.Expression);
        Assert.Equal(new object[] { Interval.DAY }, candle.Values);
        Assert.True(Evaluate(candle, new CandleStickEventDto { Open = 1, Close = 2, Interval = Interval.DAY }));
        Assert.False(Evaluate(candle, new CandleStickEventDto { Open = 1, Close = 2, Interval = Interval.WEEK }));

        var position = TypeUtilities.NormalizeExpression(typeof(PositionDto), "LastPrice > EnterPrice and not IsExited");
        Assert.Equal("System.Convert.ToDouble(x.LastPrice) > System.Convert.ToDouble(x.EnterPrice) && ! x.IsExited", position.Expression);
        Assert.True(Evaluate(position, new PositionDto { LastPrice = 11, EnterPrice = 10 }));

        var insider = TypeUtilities.NormalizeExpression(typeof(InsiderTradingEventDto), "TransactionOwner == TransactionOwner.DIRECTOR");
        // The name TransactionOwner is rewritten to the property OwnerType, while
        // TransactionOwner.DIRECTOR becomes a placeholder value.
        Assert.Equal("x.OwnerType == @0", insider.Expression);
        Assert.True(Evaluate(insider, new InsiderTradingEventDto { OwnerType = TransactionOwner.DIRECTOR }));

        // Without a type, only keywords and literals change. TRUEX stays as it is because only the
        // whole word True becomes true. Quoted ISO dates and date-times become DateTime(...)
        // calls.
        Assert.Equal("a || TRUEX && true && d > DateTime(2020,1,31) && e < DateTime(2020,1,31,10,5,0)",
            TypeUtilities.NormalizeExpression("a OR TRUEX AND True AND d > '2020-01-31' AND e < '2020-01-31T10:05:00'").Expression);
    }

    [Fact]
    public void IntervalArithmetic()
    {
        var wed = new DateTime(2024, 5, 15, 13, 47, 10);
        // 13:47 falls in the 12:00–16:00 block of four-hour blocks counted from midnight.
        Assert.Equal(new DateTime(2024, 5, 15, 12, 0, 0), wed.RoundDown(Interval.FOUR_HOURS));
        // 2024-05-15 is a Wednesday, and the week rounds down to Sunday the 12th.
        Assert.Equal(new DateTime(2024, 5, 12), wed.RoundDown(Interval.WEEK));
        Assert.Equal(new DateTime(2024, 5, 1), wed.RoundDown(Interval.MONTH));
        // 47 rounds down to 45, the nearest multiple of 3 minutes.
        Assert.Equal(new DateTime(2024, 5, 15, 13, 45, 0), wed.RoundDown(Interval.THREE_MINUTES));
        // A time already on a boundary still moves up to the next one: 12:00 becomes 16:00, not
        // 12:00.
        Assert.Equal(new DateTime(2024, 5, 15, 16, 0, 0), new DateTime(2024, 5, 15, 12, 0, 0).RoundUp(Interval.FOUR_HOURS));
        Assert.Equal(new DateTime(2024, 5, 15, 14, 0, 0), wed.RoundUp(Interval.ONE_HOUR));
        // Adding a month to Jan 31 clamps to Feb 29 in leap year 2024.
        Assert.Equal(new DateTime(2024, 2, 29), new DateTime(2024, 1, 31).AddInterval(Interval.MONTH));
        Assert.Equal(new DateTime(2024, 1, 1, 1, 30, 0), new DateTime(2024, 1, 1).AddInterval(Interval.THIRTY_MINUTES, 3));
        // MONTH counts as a fixed 30 days when turned into a TimeSpan.
        Assert.Equal(TimeSpan.FromDays(30), Interval.MONTH.ToTimeSpan());
        Assert.Equal(TimeSpan.FromMinutes(15), Interval.FIFTEEN_MINUTES.ToTimeSpan());
        Assert.Equal("15min", Interval.FIFTEEN_MINUTES.ToFMPInterval());
        Assert.Equal("4hour", Interval.FOUR_HOURS.ToFMPInterval());
        // DAY has no mapping in this format and throws.
        Assert.Throws<ArgumentException>(() => Interval.DAY.ToFMPInterval());
    }

    [Fact]
    public void DurationAndTimeLiterals()
    {
        // Surrounding spaces are trimmed, and the lowercase suffix d is accepted.
        Assert.True(TypeUtilities.TryParseDuration(" 2d ", out var days));
        Assert.Equal(TimeSpan.FromDays(2), days);
        Assert.Equal(TimeSpan.FromMinutes(90), TypeUtilities.ParseDuration("90M"));
        Assert.Equal(TimeSpan.FromHours(12), TypeUtilities.ParseDuration("12H"));
        // Suffixes other than D, H and M, negative numbers, a missing or non-numeric number, and
        // empty input are all rejected without throwing.
        foreach (var bad in new[] { "5W", "5S", "-1D", "D", "xD", "" })
            Assert.False(TypeUtilities.TryParseDuration(bad, out _), bad);
        Assert.Throws<FormatException>(() => TypeUtilities.ParseDuration("5W"));

        // The fraction .5 becomes 500 milliseconds at offset zero.
        Assert.Equal(new DateTimeOffset(2024, 1, 2, 3, 4, 5, 500, TimeSpan.Zero), TypeUtilities.ParseTime("2024-01-02T03:04:05.5Z"));
        Assert.True(TypeUtilities.TryParseTime("2024-01-02", out var date));
        // A date alone parses as midnight at offset zero.
        Assert.Equal(new DateTimeOffset(2024, 1, 2, 0, 0, 0, TimeSpan.Zero), date);
        Assert.False(TypeUtilities.TryParseTime("02/01/2024", out _));
        Assert.Throws<FormatException>(() => TypeUtilities.ParseTime("2024-13-01"));
    }

    [Fact]
    public void DomainsMapToEventTypesAndMeasurementFields()
    {
        // Each domain except DERIVED round-trips through its event type.
        foreach (var domain in Enum.GetValues<DataDomain>().Where(d => d != DataDomain.DERIVED))
            Assert.Equal(domain, TypeUtilities.GetTypeDomain(domain.GetDomainType()));
        Assert.Equal(typeof(PositionDto), DataDomain.POSITION.GetDomainType());
        Assert.Equal(DataDomain.CANDLE, TypeUtilities.GetTypeDomain<CandleStickEventDto>());
        Assert.Throws<ArgumentException>(() => DataDomain.DERIVED.GetDomainType());
        Assert.Throws<ArgumentException>(() => TypeUtilities.GetTypeDomain<string>());

        var candle = DataDomain.CANDLE.GetMeasurementFields();
        // The five candle fields come back in this order, all typed double.
        Assert.Equal(new[] { "Open", "Low", "High", "Close", "Volume" }, candle.Select(f => f.Name));
        Assert.All(candle, f => Assert.Equal(typeof(double), f.Type));
        Assert.Equal("Close", candle[3].Description);
        var income = DataDomain.INCOME.GetMeasurementFields();
        Assert.Contains(income, f => f.Name == "Revenue" && f.Type == typeof(long?));
        // Period is left out of INCOME's measurement fields, while Revenue stays, typed long?.
        Assert.DoesNotContain(income, f => f.Name == "Period");
    }

    [Fact]
    public void SchemaFieldCallFormsCarryTheirMeaning()
    {
        SchemaFieldAttribute Field(Type type, string property) =>
            type.GetProperty(property)!.GetCustomAttribute<SchemaFieldAttribute>()!;

        var expression = Field(typeof(SignalConfig), nameof(SignalConfig.Expression));
        // SignalConfig.Expression is keyed "IS" in documents, is required, and is parsed as an
        // expression with precedence 2.
        Assert.Equal(("IS", true, true, 2), (expression.Name, expression.IsRequired, expression.IsExpression, expression.Precedence));
        var streak = Field(typeof(SignalConfig), nameof(SignalConfig.StreakBarInterval));
        Assert.Equal((false, false, 3), (streak.IsRequired, streak.IsExpression, streak.Precedence));
        var kindless = Field(typeof(OrderBlockArgs), nameof(OrderBlockArgs.FvgBodyRatio));
        Assert.Equal((SchemaStructureKind.SCALAR, true), (kindless.Kind, kindless.IsRequired));
        var named = Field(typeof(IndicatorConfig), nameof(IndicatorConfig.Filter));
        Assert.Equal((SchemaStructureKind.SCALAR, false), (named.Kind, named.IsRequired));
        Assert.Equal(SchemaStructureKind.SCALAR, Field(typeof(IncomeEventDto), nameof(IncomeEventDto.Revenue)).Kind);
    }

    [Fact]
    public void EffectiveEvaluationIntervalIsTheFinerOne()
    {
        // Whichever interval is finer wins, whichever way round the two are set.
        Assert.Equal(Interval.FIVE_MINUTES, new IndicatorConfig { Interval = Interval.DAY, EvaluationInterval = Interval.FIVE_MINUTES }.EffectiveEvaluationInterval);
        Assert.Equal(Interval.FIVE_MINUTES, new IndicatorConfig { Interval = Interval.FIVE_MINUTES, EvaluationInterval = Interval.DAY }.EffectiveEvaluationInterval);
        // A config with neither interval set gives FIFTEEN_MINUTES.
        Assert.Equal(Interval.FIFTEEN_MINUTES, new IndicatorConfig().EffectiveEvaluationInterval);
    }

    [Fact]
    public void NameCasingAndTypeClassification()
    {
        // Only the first character is lowercased, so an acronym prefix keeps its remaining
        // capitals.
        Assert.Equal("uRLPath", TypeUtilities.ToCamel("URLPath"));
        Assert.Equal("close-price", TypeUtilities.ToKebabCase("ClosePrice"));
        Assert.Equal("market_cap", TypeUtilities.ToSnakeCase("MarketCap"));
        Assert.Equal(typeof(int), TypeUtilities.Unwrap(typeof(int?)));
        // Unwrap strips a nullable, an array, or a List<> down to the element type, and returns a
        // plain type unchanged.
        Assert.Equal(typeof(string), TypeUtilities.Unwrap(typeof(string[])));
        Assert.Equal(typeof(double), TypeUtilities.Unwrap(typeof(List<double>)));
        Assert.Equal(typeof(string), TypeUtilities.Unwrap(typeof(string)));

        Assert.True(typeof(long?).IsInteger() && typeof(decimal).IsFloat() && typeof(bool?).IsBoolean());
        Assert.True(typeof(Interval?).IsEnum() && typeof(TimeSpan?).IsDuration() && typeof(DateTimeOffset).IsTime());
        Assert.False(typeof(char).IsInteger() || typeof(double).IsInteger() || typeof(int).IsFloat() || typeof(string).IsTime());
        // Enums are never classed as integers, nullable or not.
        Assert.False(typeof(Interval).IsInteger() || typeof(Interval?).IsInteger());
    }

    [Fact]
    public void CryptoHashesSignsAndCompares()
    {
        Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", Crypto.Sha256Hex("abc"));
        // The string overload hashes the UTF-8 bytes, so both forms give the same hex.
        Assert.Equal(Crypto.Sha256Hex("abc"), Crypto.Sha256Hex("abc"u8.ToArray()));
        Assert.Equal("97yD9DBThCSxMpjmqm+xQ+9NWaFJRhdZl0edvC0aPNg=",
            Crypto.HmacSha256Base64("The quick brown fox jumps over the lazy dog", "key"));
        // An empty HMAC key throws ArgumentException.
        Assert.Throws<ArgumentException>(() => Crypto.HmacSha256Base64("message", ""));
        Assert.True(Crypto.ConstantTimeEquals("sig", "sig"));
        // A one-character difference and a null operand both compare unequal.
        Assert.False(Crypto.ConstantTimeEquals("sig", "sih") || Crypto.ConstantTimeEquals("sig", null!));
    }
}
