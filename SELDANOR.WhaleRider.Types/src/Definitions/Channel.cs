#pragma warning disable CS8618
using System.ComponentModel;
using SELDANOR.Framework.Common.Types;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.Definitions;

#region Chart Features

/// <summary>
/// Numeric values follow declaration order from zero, so inserting a member mid-list shifts every
/// later value. Any channel stored or sent as a number would then read as a different channel.
/// Display order comes from FieldPrecedence, not from that position.
/// </summary>
public enum Channel
{
    /// <summary>
    /// Bollinger Bands channel based on standard deviation from a moving average
    /// </summary>
    [Description("Bollinger Bands channel based on standard deviation from a moving average")]
    [FieldPrecedence(1)]
    BOLLINGER_BANDS,

    /// <summary>
    /// Donchian Channel based on highest high and lowest low over a period
    /// </summary>
    [Description("Donchian Channel based on highest high and lowest low over a period")]
    [FieldPrecedence(2)]
    DONCHIAN_CHANNELS,

    /// <summary>
    /// STARC Bands (Stoller Average Range Channel) based on ATR from a moving average
    /// </summary>
    [Description("STARC Bands (Stoller Average Range Channel) based on ATR from a moving average")]
    [FieldPrecedence(3)]
    STARC_BANDS,

    /// <summary>
    /// Channel based purely on standard deviation from a central line
    /// </summary>
    [Description("Channel based purely on standard deviation from a central line")]
    [FieldPrecedence(4)]
    STANDARD_DEVIATION_CHANNELS
}

/// <summary>
/// CENTER has the highest precedence number even though it lies between UPPER and LOWER in price.
/// It is listed last, and its value is 2, so code must not rely on numeric order to mean price
/// order.
/// </summary>
public enum ChannelBand
{
    /// <summary>
    /// The upper boundary of the channel
    /// </summary>
    [Description("The upper boundary of the channel")]
    [FieldPrecedence(1)]
    UPPER,

    /// <summary>
    /// The lower boundary of the channel
    /// </summary>
    [Description("The lower boundary of the channel")]
    [FieldPrecedence(2)]
    LOWER,

    /// <summary>
    /// The middle (typically the moving average) of the channel
    /// </summary>
    [Description("The middle (typically the moving average) of the channel")]
    [FieldPrecedence(3)]
    CENTER
}

/// <summary>
/// Unlike ChannelBand, this enum has no centre member. It only names the two bounding trend lines,
/// with UPPER = 0 and LOWER = 1.
/// </summary>
public enum LineBand
{
    /// <summary>
    /// The upper trend line, typically acting as resistance
    /// </summary>
    [Description("The upper trend line, typically acting as resistance")]
    [FieldPrecedence(1)]
    UPPER,

    /// <summary>
    /// The lower trend line, typically acting as support
    /// </summary>
    [Description("The lower trend line, typically acting as support")]
    [FieldPrecedence(2)]
    LOWER
}

/// <summary>
/// Neither member carries a FieldPrecedence attribute, unlike most enums in this file. ER is 0 and
/// Kama is 1 by declaration order.
/// </summary>
public enum KamaMetric
{
    /// <summary>
    /// Efficiency Ratio is the fractal efficiency of price changes
    /// </summary>
    [Description("Efficiency Ratio is the fractal efficiency of price changes")]
    ER,

    /// <summary>
    /// Kaufman’s adaptive moving average
    /// </summary>
    [Description("Kaufman’s adaptive moving average")]
    Kama
}

#endregion

#region Entities

#region Indicators

/// <summary>
/// Only the MACD line and the histogram are named here; no separate member exists for the signal
/// line. The histogram is the MACD line minus the signal line, so with MACD 1.5 and signal 1.2 the
/// histogram is 0.3.
/// </summary>
public enum MacdMetric
{
    /// <summary>
    /// Returns the MACD line (Fast EMA - Slow EMA)
    /// </summary>
    [Description("Returns the MACD line (Fast EMA - Slow EMA)")]
    MACD,
    /// <summary>
    /// Returns the MACD histogram (MACD line - Signal line)
    /// </summary>
    [Description("Returns the MACD histogram (MACD line - Signal line)")]
    HISTOGRAM
}

#endregion

#region Pivot Point Values

/// <summary>
/// This enum says which kind of level is wanted, while PivotPointLevel says which exact level.
/// RESISTANCE and SUPPORT each stand for a group of levels above or below PIVOT.
/// </summary>
public enum PivotPointMetric
{
    /// <summary>
    /// Identifies resistance levels above the pivot point
    /// </summary>
    [Description("Identifies resistance levels above the pivot point")]
    [FieldPrecedence(1)]
    RESISTANCE,

    /// <summary>
    /// Identifies support levels below the pivot point
    /// </summary>
    [Description("Identifies support levels below the pivot point")]
    [FieldPrecedence(2)]
    SUPPORT,

    /// <summary>
    /// Identifies the central pivot reference level
    /// </summary>
    [Description("Identifies the central pivot reference level")]
    [FieldPrecedence(3)]
    PIVOT
}

#endregion

#region Pivot Point Levels

/// <summary>
/// Members run from highest price to lowest, R3 down to S3. Precedence 1 to 7 follows that same
/// order, so sorting by either gives a top-to-bottom ladder with PP in the middle at value 3.
/// </summary>
public enum PivotPointLevel
{
    /// <summary>
    /// This is the outermost level above the pivot, further out than R2 and R1.
    /// </summary>
    [Description("Resistance level 3 (highest resistance)")]
    [FieldPrecedence(1)]
    R3,

    [Description("Resistance level 2")]
    [FieldPrecedence(2)]
    R2,

    [Description("Resistance level 1")]
    [FieldPrecedence(3)]
    R1,

    /// <summary>
    /// This is the central level. Resistance levels sit above it and support levels below it.
    /// </summary>
    [Description("Pivot Point (central reference level)")]
    [FieldPrecedence(4)]
    PP,

    [Description("Support level 1")]
    [FieldPrecedence(5)]
    S1,

    [Description("Support level 2")]
    [FieldPrecedence(6)]
    S2,

    /// <summary>
    /// This is the outermost level below the pivot, further out than S2 and S1.
    /// </summary>
    [Description("Support level 3 (strongest support)")]
    [FieldPrecedence(7)]
    S3,
}

/// <summary>
/// The member names carry no ratio; only the Description text does. RT1 through RT5 are the
/// ascending ratios 23.6%, 38.2%, 50%, 61.8% and 78.6%. On a move from 100 to 200, RT3 (50%) sits
/// at 150 and RT4 (61.8%) at 138.2 when measured down from the high.
/// </summary>
public enum RetracementLevel
{
    [Description("23.6% retracement")]
    [FieldPrecedence(1)]
    RT1,

    [Description("38.2% retracement")]
    [FieldPrecedence(2)]
    RT2,

    /// <summary>
    /// The 50% level is listed with the other ratios even though it comes from the midpoint of the
    /// move rather than from a Fibonacci ratio.
    /// </summary>
    [Description("50.0% retracement")]
    [FieldPrecedence(3)]
    RT3,

    [Description("61.8% retracement")]
    [FieldPrecedence(4)]
    RT4,

    [Description("78.6% retracement")]
    [FieldPrecedence(5)]
    RT5
}

#endregion

#endregion

#region Data

/// <summary>
/// Declaration order and precedence match here, 0..18 against 1..19. A new domain appended at the
/// end keeps existing numeric values intact, while an insertion would shift them. DERIVED is
/// computed from other indicator expressions, so it does not name a raw data feed the way the other
/// members do.
/// </summary>
public enum DataDomain
{
    /// <summary>
    /// Market price data represented as candlestick bars
    /// </summary>
    [Description("Market price data represented as candlestick bars")]
    [FieldPrecedence(1)]
    CANDLE,

    /// <summary>
    /// Domain for indicators computed from indicator expressions instead of raw market data
    /// </summary>
    [FieldPrecedence(2)]
    [Description("Domain for indicators computed from indicator expressions instead of raw market data")]
    DERIVED,

    /// <summary>
    /// Income statement financial data
    /// </summary>
    [Description("Income statement financial data")]
    [FieldPrecedence(3)]
    INCOME,

    /// <summary>
    /// Balance sheet financial data
    /// </summary>
    [Description("Balance sheet financial data")]
    [FieldPrecedence(4)]
    BALANCE_SHEET,

    /// <summary>
    /// Cash flow statement financial data
    /// </summary>
    [Description("Cash flow statement financial data")]
    [FieldPrecedence(5)]
    CASH_FLOW,

    /// <summary>
    /// Market cap data
    /// </summary>
    [Description("Market cap data")]
    [FieldPrecedence(6)]
    MARKET_CAP,

    /// <summary>
    /// Dividend payment data
    /// </summary>
    [Description("Dividend payment data")]
    [FieldPrecedence(7)]
    DIVIDEND,

    /// <summary>
    /// Stock split information
    /// </summary>
    [Description("Stock split information")]
    [FieldPrecedence(8)]
    SPLIT,

    /// <summary>
    /// Stock delisting information
    /// </summary>
    [Description("Stock delisting information")]
    [FieldPrecedence(9)]
    DELIST,

    /// <summary>
    /// Financial ratios such as P/E, EPS, etc.
    /// </summary>
    [Description("Financial ratios such as P/E, EPS, etc.")]
    [FieldPrecedence(10)]
    RATIO,

    /// <summary>
    /// Sector price-to-earnings data
    /// </summary>
    [Description("Sector price-to-earnings data")]
    [FieldPrecedence(11)]
    SECTOR_PE,

    /// <summary>
    /// Insider transactions and holdings
    /// </summary>
    [Description("Insider transactions and holdings")]
    [FieldPrecedence(12)]
    INSIDERS,

    /// <summary>
    /// Consolidated short interest data
    /// </summary>
    [Description("Consolidated short interest data")]
    [FieldPrecedence(13)]
    CONSOLIDATED_SHORT,

    /// <summary>
    /// Daily reported short interest data
    /// </summary>
    [Description("Daily reported short interest data")]
    [FieldPrecedence(14)]
    DAILY_SHORT,

    /// <summary>
    /// Congress trading activity data
    /// </summary>
    [Description("Congress trading activity data")]
    [FieldPrecedence(15)]
    CONGRESS,

    /// <summary>
    /// Economy data such as GDP, INFLATION_RATE etc.
    /// </summary>
    [Description("Economy data such as GDP, INFLATION_RATE etc.")]
    [FieldPrecedence(16)]
    ECONOMY,

    /// <summary>
    /// Scheduled company reports containing estimated and actual earnings, revenue, and other financial results.
    /// </summary>
    [Description("Scheduled company reports containing estimated and actual earnings, revenue, and other financial results.")]
    [FieldPrecedence(17)]
    CALENDAR_REPORT,

    /// <summary>
    /// Position-related data such as enter price, size, etc.
    /// </summary>
    [Description("Position-related data such as enter price, size, etc.")]
    [FieldPrecedence(18)]
    POSITION,

    /// <summary>
    /// Index data represented as candlestick bars
    /// </summary>
    [Description("Index data represented as candlestick bars")]
    [FieldPrecedence(19)]
    INDEX
}

/// <summary>
/// Each EnumAlias string must match the external indicator name exactly, including case and leading
/// digits such as "3Month…" or "30Year…". The member names are shortened and do not always match
/// their alias. For example, HOUSING_STARTS maps to the long alias
/// "newPrivatelyOwnedHousingUnitsStartedTotalUnits".
/// </summary>
public enum EconomicIndicator
{
    /// <summary>
    /// Gross Domestic Product
    /// </summary>
    [Description("Gross Domestic Product")]
    [EnumAlias("GDP")]
    [FieldPrecedence(1)]
    GDP,

    /// <summary>
    /// Real Gross Domestic Product
    /// </summary>
    [Description("Real Gross Domestic Product")]
    [EnumAlias("realGDP")]
    [FieldPrecedence(2)]
    REAL_GDP,

    /// <summary>
    /// Nominal potential Gross Domestic Product
    /// </summary>
    [Description("Nominal potential Gross Domestic Product")]
    [EnumAlias("nominalPotentialGDP")]
    [FieldPrecedence(3)]
    NOMINAL_POTENTIAL_GDP,

    /// <summary>
    /// Real GDP per capita
    /// </summary>
    [Description("Real GDP per capita")]
    [EnumAlias("realGDPPerCapita")]
    [FieldPrecedence(4)]
    REAL_GDP_PER_CAPITA,

    /// <summary>
    /// Federal funds interest rate
    /// </summary>
    [Description("Federal funds interest rate")]
    [EnumAlias("federalFunds")]
    [FieldPrecedence(5)]
    FEDERAL_FUNDS,

    /// <summary>
    /// Consumer Price Index
    /// </summary>
    [Description("Consumer Price Index")]
    [EnumAlias("CPI")]
    [FieldPrecedence(6)]
    CPI,

    /// <summary>
    /// Inflation rate
    /// </summary>
    [Description("Inflation rate")]
    [EnumAlias("inflationRate")]
    [FieldPrecedence(7)]
    INFLATION_RATE,

    /// <summary>
    /// Inflation
    /// </summary>
    [Description("Inflation")]
    [EnumAlias("inflation")]
    [FieldPrecedence(8)]
    INFLATION,

    /// <summary>
    /// Retail sales
    /// </summary>
    [Description("Retail sales")]
    [EnumAlias("retailSales")]
    [FieldPrecedence(9)]
    RETAIL_SALES,

    /// <summary>
    /// Consumer sentiment index
    /// </summary>
    [Description("Consumer sentiment index")]
    [EnumAlias("consumerSentiment")]
    [FieldPrecedence(10)]
    CONSUMER_SENTIMENT,

    /// <summary>
    /// Durable goods orders
    /// </summary>
    [Description("Durable goods orders")]
    [EnumAlias("durableGoods")]
    [FieldPrecedence(11)]
    DURABLE_GOODS,

    /// <summary>
    /// Unemployment rate
    /// </summary>
    [Description("Unemployment rate")]
    [EnumAlias("unemploymentRate")]
    [FieldPrecedence(12)]
    UNEMPLOYMENT_RATE,

    /// <summary>
    /// Total non-farm payroll
    /// </summary>
    [Description("Total non-farm payroll")]
    [EnumAlias("totalNonfarmPayroll")]
    [FieldPrecedence(13)]
    TOTAL_NONFARM_PAYROLL,

    /// <summary>
    /// Initial unemployment claims
    /// </summary>
    [Description("Initial unemployment claims")]
    [EnumAlias("initialClaims")]
    [FieldPrecedence(14)]
    INITIAL_CLAIMS,

    /// <summary>
    /// Industrial production total index
    /// </summary>
    [Description("Industrial production total index")]
    [EnumAlias("industrialProductionTotalIndex")]
    [FieldPrecedence(15)]
    INDUSTRIAL_PRODUCTION,

    /// <summary>
    /// New privately-owned housing units started
    /// </summary>
    [Description("New privately-owned housing units started")]
    [EnumAlias("newPrivatelyOwnedHousingUnitsStartedTotalUnits")]
    [FieldPrecedence(16)]
    HOUSING_STARTS,

    /// <summary>
    /// Total vehicle sales
    /// </summary>
    [Description("Total vehicle sales")]
    [EnumAlias("totalVehicleSales")]
    [FieldPrecedence(17)]
    TOTAL_VEHICLE_SALES,

    /// <summary>
    /// Retail money funds
    /// </summary>
    [Description("Retail money funds")]
    [EnumAlias("retailMoneyFunds")]
    [FieldPrecedence(18)]
    RETAIL_MONEY_FUNDS,

    /// <summary>
    /// Smoothed US recession probabilities
    /// </summary>
    [Description("Smoothed US recession probabilities")]
    [EnumAlias("smoothedUSRecessionProbabilities")]
    [FieldPrecedence(19)]
    US_RECESSION_PROBABILITY,

    /// <summary>
    /// 3-month or 90-day CD interest rates and yields
    /// </summary>
    [Description("3-month or 90-day CD interest rates and yields")]
    [EnumAlias("3MonthOr90DayRatesAndYieldsCertificatesOfDeposit")]
    [FieldPrecedence(20)]
    THREE_MONTH_RATE,

    /// <summary>
    /// Commercial bank interest rate on credit card plans
    /// </summary>
    [Description("Commercial bank interest rate on credit card plans")]
    [EnumAlias("commercialBankInterestRateOnCreditCardPlansAllAccounts")]
    [FieldPrecedence(21)]
    CREDIT_CARD_INTEREST_RATE,

    /// <summary>
    /// 30-year fixed-rate mortgage average
    /// </summary>
    [Description("30-year fixed-rate mortgage average")]
    [EnumAlias("30YearFixedRateMortgageAverage")]
    [FieldPrecedence(22)]
    THIRTY_YEAR_MORTGAGE,

    /// <summary>
    /// 15-year fixed-rate mortgage average
    /// </summary>
    [Description("15-year fixed-rate mortgage average")]
    [EnumAlias("15YearFixedRateMortgageAverage")]
    [FieldPrecedence(23)]
    FIFTEEN_YEAR_MORTGAGE
}

/// <summary>
/// Values start at 1 on purpose, so an unset MarketIndex (default 0) matches no member. It
/// therefore cannot be mistaken for SP500.
/// </summary>
public enum MarketIndex
{
    /// <summary>
    /// S&P 500 Index
    /// </summary>
    [Description("S&P 500 Index")]
    [FieldPrecedence(1)]
    SP500 = 1,

    /// <summary>
    /// NASDAQ 100 Index
    /// </summary>
    [Description("NASDAQ 100 Index")]
    [FieldPrecedence(2)]
    NASDAQ100 = 2,

    /// <summary>
    /// Dow Jones Industrial Average
    /// </summary>
    [Description("Dow Jones Industrial Average")]
    [FieldPrecedence(3)]
    DOW30 = 3
}

#endregion

#region Finance Rules

/// <summary>
/// Each method reads the commission amount differently. For 100 shares at 50, a rate of 0.01 costs
/// 1.00 per share basis, 0.01 per order basis, or 0.01% of 5000 = 0.50 on a percentage basis if the
/// rate is expressed in percent.
/// </summary>
public enum CommissionMethod
{
    /// <summary>
    /// A fixed commission is charged per share traded
    /// </summary>
    [Description("A fixed commission is charged per share traded")]
    [FieldPrecedence(1)]
    COST_PER_SHARE,

    /// <summary>
    /// A fixed commission is charged per order
    /// </summary>
    [Description("A fixed commission is charged per order")]
    [FieldPrecedence(2)]
    COST_PER_ORDER,

    /// <summary>
    /// A commission is charged as a percentage of the total trade value
    /// </summary>
    [Description("A commission is charged as a percentage of the total trade value")]
    [FieldPrecedence(3)]
    PERCENTAGE_OF_TRADE_VALUE
}

/// <summary>
/// This exposes the strategies that an execution runs, as allocation configs. The setter allows the
/// whole array to be replaced at once.
/// </summary>
public interface ITradingExecution
{
    StrategyAllocationConfig[] Strategies { get; set; }
}

public enum PositionAction
{
    /// <summary>
    /// Open a new position or add to an existing one
    /// </summary>
    [Description("Open a new position or add to an existing one")]
    [FieldPrecedence(1)]
    ENTER,

    /// <summary>
    /// Close an existing position or reduce exposure
    /// </summary>
    [Description("Close an existing position or reduce exposure")]
    [FieldPrecedence(2)]
    EXIT
}

/// <summary>
/// NONE is value 0, so an unset mode never closes positions to make room for a new entry.
/// </summary>
public enum PositionReplacementMode
{
    /// <summary>
    /// Never close existing positions to free capital for a new entry
    /// </summary>
    [Description("Never close existing positions to free capital for a new entry")]
    [FieldPrecedence(1)]
    NONE,

    /// <summary>
    /// Replace the best existing position when capital is unavailable
    /// </summary>
    [Description("Replace the best existing position when capital is unavailable")]
    [FieldPrecedence(2)]
    BEST,

    /// <summary>
    /// Replace the worst existing position when capital is unavailable
    /// </summary>
    [Description("Replace the worst existing position when capital is unavailable")]
    [FieldPrecedence(3)]
    WORST
}

/// <summary>
/// IDLE is value 0, so a default PositionState means no position is held.
/// </summary>
public enum PositionState
{
    /// <summary>
    /// No active position is currently held
    /// </summary>
    [Description("No active position is currently held")]
    [FieldPrecedence(1)]
    IDLE,

    /// <summary>
    /// A position has been opened and is currently active
    /// </summary>
    [Description("A position has been opened and is currently active")]  
    [FieldPrecedence(2)]
    ENTERED,

    /// <summary>
    /// The position has been closed
    /// </summary>
    [Description("The position has been closed")]
    [FieldPrecedence(3)]
    EXITED
}

/// <summary>
/// BUY is value 0, so a default OrderSide is a buy.
/// </summary>
public enum OrderSide
{
    /// <summary>
    /// Buy order that opens or increases a long position
    /// </summary>
    [Description("Buy order that opens or increases a long position")]
    [FieldPrecedence(1)]
    BUY,

    /// <summary>
    /// Sell order that closes or increases a short position
    /// </summary>
    [Description("Sell order that closes or increases a short position")]
    [FieldPrecedence(2)]
    SELL
}

/// <summary>
/// ON_GOING is value 0 and is the default. ON_CLOSE defers persistence until execution completes or
/// a position closes.
/// </summary>
public enum ConsistencyPolicy
{
    /// <summary>
    /// Persist and update positions continuously as new events arrive
    /// </summary>
    [Description("Persist and update positions continuously as new events arrive")]
    [FieldPrecedence(1)]
    ON_GOING,

    /// <summary>
    /// Persist positions only when execution is completed or a position is closed
    /// </summary>
    [Description("Persist positions only when execution is completed or a position is closed")]
    [FieldPrecedence(2)]
    ON_CLOSE
}

#endregion

#region General

/// <summary>
/// FULL is not a calendar period. It covers the whole available range, so it yields a single
/// aggregate.
/// </summary>
public enum PerformanceInterval
{
    /// <summary>
    /// Performance aggregated by individual trading days
    /// </summary>
    [Description("Performance aggregated by individual trading days")]
    [FieldPrecedence(1)]
    DAILY,

    /// <summary>
    /// Performance aggregated by calendar week
    /// </summary>
    [Description("Performance aggregated by calendar week")]
    [FieldPrecedence(2)]
    WEEKLY,

    /// <summary>
    /// Performance aggregated by calendar month
    /// </summary>
    [Description("Performance aggregated by calendar month")]
    [FieldPrecedence(3)]
    MONTHLY,

    /// <summary>
    /// Performance aggregated by calendar year
    /// </summary>
    [Description("Performance aggregated by calendar year")]
    [FieldPrecedence(4)]
    YEARLY,

    /// <summary>
    /// Performance aggregated over the full available time range
    /// </summary>
    [Description("Performance aggregated over the full available time range")]
    [FieldPrecedence(5)]
    FULL
}

/// <summary>
/// PARTIAL and FAILED are told apart by whether any position closed. FAILED means none did, and
/// PARTIAL means some did. QUEUED is value 0, which is the default status.
/// </summary>
public enum LiquidationStatus
{
    /// <summary>
    /// Liquidation request has been accepted and queued for execution
    /// </summary>
    [Description("Liquidation request has been accepted and queued for execution")]
    [FieldPrecedence(1)]
    QUEUED,

    /// <summary>
    /// Liquidation process completed successfully
    /// </summary>
    [Description("Liquidation process completed successfully")]
    [FieldPrecedence(2)]
    COMPLETED,

    /// <summary>
    /// Liquidation partially completed - some positions were closed
    /// </summary>
    [Description("Liquidation partially completed - some positions were closed")]
    [FieldPrecedence(3)]
    PARTIAL,

    /// <summary>
    /// Liquidation process failed - no positions were closed
    /// </summary>
    [Description("Liquidation process failed - no positions were closed")]
    [FieldPrecedence(4)]
    FAILED
}

#endregion

#region Schemas

/// <summary>
/// This is the minimal contract for named schema contexts; only a read-only Name is required.
/// </summary>
public interface IContextBase
{
    string Name { get; }
}

#region Schemas / Criteria

/// <summary>
/// ADVANCE is value 0, so a default effect lets evaluation continue rather than abort.
/// </summary>
public enum CriteriaEffect
{
    /// <summary>
    /// Allow the criteria evaluation to continue to the next step
    /// </summary>
    [Description("Allow the criteria evaluation to continue to the next step")]
    [FieldPrecedence(1)]
    ADVANCE,

    /// <summary>
    /// Stop evaluation and abort the current decision path
    /// </summary>
    [Description("Stop evaluation and abort the current decision path")]
    [FieldPrecedence(2)]
    ABORT
}

#endregion

#region Schemas / Indicators

/// <summary>
/// Domain and Interval are read-only here, while Name and Steps can be reassigned. Interval is
/// nullable because only CANDLE data needs it.
/// </summary>
public interface IIndicatorConfig
{
    string Name { get; set; }

    DataDomain Domain { get; }

    /// <summary>
    /// Trading interval (e.g., minute, hour, day) This 
    /// value MUST be included when using CANDLE data.
    /// </summary>
    Interval? Interval { get; }

    /// <summary>
    /// Steps are held as an ordered array of steps.
    /// </summary>
    IndicatorStep[] Steps { get; set; }
}

/// <summary>
/// Precedence does not follow declaration order. For example, RSI is 1 in value but 5 in
/// precedence, and SMA is 6 in value but 2 in precedence. Sorting for display must therefore use
/// FieldPrecedence rather than the numeric value.
/// </summary>
public enum IndicatorStepType
{
    /// <summary>
    /// Returns the raw input value without any transformation
    /// </summary>
    [Description("Returns the raw input value without any transformation")]
    [FieldPrecedence(1)]
    RAW,

    /// <summary>
    /// Relative Strength Index
    /// </summary>
    [Description("Relative Strength Index")]
    [FieldPrecedence(5)]
    RSI,

    /// <summary>
    /// Williams %R oscillator
    /// </summary>
    [Description("Williams %R oscillator")]
    [FieldPrecedence(14)]
    WILLIAMS_R,

    /// <summary>
    /// Average Directional Index
    /// </summary>
    [Description("Average Directional Index")]
    [FieldPrecedence(8)]
    ADX,

    /// <summary>
    /// Average True Range
    /// </summary>
    [Description("Average True Range")]
    [FieldPrecedence(6)]
    ATR,

    /// <summary>
    /// Average True Range Percentage
    /// </summary>
    [Description("Average True Range Percentage")]
    [FieldPrecedence(18)]
    ATRP,

    /// <summary>
    /// Simple Moving Average
    /// </summary>
    [Description("Simple Moving Average")]
    [FieldPrecedence(2)]
    SMA,

    /// <summary>
    /// Exponential Moving Average
    /// </summary>
    [Description("Exponential Moving Average")]
    [FieldPrecedence(3)]
    EMA,

    /// <summary>
    /// Weighted Moving Average
    /// </summary>
    [Description("Weighted Moving Average")]
    [FieldPrecedence(15)]
    WMA,

    /// <summary>
    /// Double Exponential Moving Average
    /// </summary>
    [Description("Double Exponential Moving Average")]
    [FieldPrecedence(16)]
    DEMA,

    /// <summary>
    /// Triple Exponential Moving Average
    /// </summary>
    [Description("Triple Exponential Moving Average")]
    [FieldPrecedence(17)]
    TEMA,

    /// <summary>
    /// Volume Weighted Average Price
    /// </summary>
    [Description("Volume Weighted Average Price")]
    [FieldPrecedence(4)]
    VWAP,

    /// <summary>
    /// On-Balance Volume
    /// </summary>
    [Description("On-Balance Volume")]
    [FieldPrecedence(9)]
    OBV,

    /// <summary>
    /// Accumulation / Distribution Line
    /// </summary>
    [Description("Accumulation / Distribution Line")]
    [FieldPrecedence(10)]
    ADL,

    /// <summary>
    /// Money Flow Index
    /// </summary>
    [Description("Money Flow Index")]
    [FieldPrecedence(11)]
    MFI,

    /// <summary>
    /// Standard Deviation
    /// </summary>
    [Description("Standard Deviation")]
    [FieldPrecedence(19)]
    STD_DEV,

    /// <summary>
    /// Chaikin Money Flow
    /// </summary>
    [Description("Chaikin Money Flow")]
    [FieldPrecedence(12)]
    CMF,

    /// <summary>
    /// Force Index
    /// </summary>
    [Description("Force Index")]
    [FieldPrecedence(20)]
    FORCE_INDEX,

    /// <summary>
    /// Moving Average Convergence Divergence
    /// </summary>
    [Description("Moving Average Convergence Divergence")]
    [FieldPrecedence(7)]
    MACD,

    /// <summary>
    /// Classic pivot point
    /// </summary>
    [Description("Classic pivot point")]
    [FieldPrecedence(21)]
    PIVOT,

    /// <summary>
    /// Rolling / sliding window pivot point
    /// </summary>
    [Description("Rolling / sliding window pivot point")]
    [FieldPrecedence(22)]
    ROLLING_PIVOT,

    /// <summary>
    /// Fibonacci retracement levels
    /// </summary>
    [Description("Fibonacci retracement levels")]
    [FieldPrecedence(23)]
    FIBONACCI,

    /// <summary>
    /// Break of Structure (BOS) or Change of Character (CHOCH)
    /// </summary>
    [Description("Break of Structure (BOS) or Change of Character (CHOCH)")]
    [FieldPrecedence(24)]
    BOS_CHOCH,

    /// <summary>
    /// Order block logic
    /// </summary>
    [Description("Order block logic")]
    [FieldPrecedence(25)]
    ORDER_BLOCK,

    /// <summary>
    /// Swing high / swing low detection
    /// </summary>
    [Description("Swing high / swing low detection")]
    [FieldPrecedence(26)]
    SWING,

    /// <summary>
    /// Value change between two points
    /// </summary>
    [Description("Value change between two points")]
    [FieldPrecedence(27)]
    CHANGE,

    /// <summary>
    /// Channel indicator (e.g. Bollinger, Donchian)
    /// </summary>
    [Description("Channel indicator (e.g. Bollinger, Donchian)")]
    [FieldPrecedence(28)]
    CHANNEL,

    /// <summary>
    /// Trend line detection
    /// </summary>
    [Description("Trend line detection")]
    [FieldPrecedence(29)]
    LINE,

    /// <summary>
    /// Candlestick pattern detection
    /// </summary>
    [Description("Candlestick pattern detection")]
    [FieldPrecedence(30)]
    PATTERN,

    /// <summary>
    /// Ranking or scoring function
    /// </summary>
    [Description("Ranking or scoring function")]
    [FieldPrecedence(31)]
    RANK,

    /// <summary>
    /// Percentile function
    /// </summary>
    [Description("Percentile function")]
    [FieldPrecedence(32)]
    PERCENTILE,

    /// <summary>
    /// Stop-and-reverse indicator (SAR, Supertrend, Chandelier)
    /// </summary>
    [Description("Stop-and-reverse indicator (SAR, Supertrend, Chandelier)")]
    [FieldPrecedence(33)]
    SAR,

    /// <summary>
    /// Linear regression slope / trend strength
    /// </summary>
    [Description("Linear regression slope / trend strength")]
    [FieldPrecedence(13)]
    SLOPE,

    /// <summary>
    /// Volume Weighted Moving Average
    /// </summary>
    [Description("Volume Weighted Moving Average")]
    [FieldPrecedence(34)]
    VWMA,

    /// <summary>
    /// Clamps a value between a minimum and maximum range
    /// </summary>
    [Description("Clamps a value between a minimum and maximum range")]
    [FieldPrecedence(36)]
    CLAMP = 35,

    /// <summary>
    /// Rounds a value down to the nearest multiple (used for bucketing/discretization)
    /// </summary>
    [Description("Rounds a value down to the nearest multiple (used for bucketing/discretization)")]
    [FieldPrecedence(37)]
    FLOOR,

    /// <summary>
    /// Volume Profile liquidity score (0 to 1) based on price-level volume concentration
    /// </summary>
    [Description("Volume Profile liquidity score (0 to 1) based on price-level volume concentration")]
    [FieldPrecedence(38)]
    VOLUME_PROFILE,

    /// <summary>
    /// Reduces a collection of values to a single value using an aggregation function
    /// </summary>
    [Description("Reduces a collection of values to a single value using an aggregation function")]
    [FieldPrecedence(39)]
    AGGREGATION,

    /// <summary>
    /// Classifies a value relative to a reference value
    /// </summary>
    [Description("Classifies a value relative to a reference value")]
    [FieldPrecedence(40)]
    THRESHOLD,

    /// <summary>
    /// Calendar-based bucketing and aggregation of values into larger time periods (e.g. DAY, WEEK, MONTH)
    /// </summary>
    [Description("Calendar-based bucketing and aggregation of values into larger time periods (e.g. DAY, WEEK, MONTH)")]
    [FieldPrecedence(41)]
    BUCKET,

    /// <summary>
    /// Absolute value transformation.
    /// </summary>
    [Description("Absolute value transformation.")]
    [FieldPrecedence(42)]
    ABS,

    /// <summary>
    /// Efficiency ratio. Progress vs total movement (0 = choppy, 1 = efficient trend). 
    /// </summary>
    [Description("Efficiency ratio. Progress vs total movement (0 = choppy, 1 = efficient trend).")]
    [FieldPrecedence(43)]
    KAMA
}

#endregion

#region Schemas / Candlesticks

#region Candlesticks / Intervals

/// <summary>
/// Numeric values run from the longest span (MONTH = 0) to the shortest (ONE_MINUTE = 11).
/// Precedence instead lists DAY, WEEK, MONTH, then hours from shortest to longest, then minutes.
/// Neither ordering should be used in place of the other.
/// </summary>
public enum Interval
{
    /// <summary>
    /// MONTH is the first member, so a default Interval value is MONTH rather than an unset state.
    /// </summary>
    [FieldPrecedence(3)]
    MONTH,
    [FieldPrecedence(2)]
    WEEK,
    /// <summary>
    /// DAY has precedence 1, so it appears first in display ordering even though its value is 2.
    /// </summary>
    [FieldPrecedence(1)]
    DAY,
    [FieldPrecedence(6)]
    FOUR_HOURS,
    [FieldPrecedence(5)]
    TWO_HOURS,
    /// <summary>
    /// Hourly intervals take precedence 4 to 6 from shortest to longest, the reverse of their
    /// declaration order.
    /// </summary>
    [FieldPrecedence(4)]
    ONE_HOUR,
    [FieldPrecedence(12)]
    THIRTY_MINUTES,
    [FieldPrecedence(11)]
    FIFTEEN_MINUTES,
    [FieldPrecedence(10)]
    FIVE_MINUTES,
    [FieldPrecedence(9)]
    THREE_MINUTES,
    [FieldPrecedence(8)]
    TWO_MINUTES,
    /// <summary>
    /// ONE_MINUTE has the largest value (11) but the first minute precedence (7). Minute intervals
    /// run from shortest to longest in precedence.
    /// </summary>
    [FieldPrecedence(7)]
    ONE_MINUTE
}
#endregion

#endregion

#endregion
