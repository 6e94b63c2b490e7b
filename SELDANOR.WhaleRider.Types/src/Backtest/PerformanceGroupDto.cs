/*
 * Holds trade statistics for one period, identified by the text of its first day. Counts, realized
 * profit and the ratio metrics are numeric. The max, min and average figures for returns,
 * durations, position values, profits and losses are strings, so callers must parse them before
 * doing any arithmetic.
 */
namespace SELDANOR.WhaleRider.Types.Backtest;


public class PerformanceGroupDto 
{ 
    
    /// <summary>
    /// Text here, whereas DrawDownResult holds the same-named field as a DateTime, so relating the
    /// two needs a conversion.
    /// </summary>
    public string FirstDayOfPeriodDateTime { get; set; }
    public int TradesCount { get; set; }
    public int WinningTradesCount { get; set; }
    public int LosingTradesCount { get; set; }
    public double RealizedProfit { get; set; }
    public string MaxReturnPct { get; set; }
    public string MinReturnPct { get; set; }
    public string AvgReturnPct { get; set; }
    public string WinnersMaxReturnPct { get; set; }
    public string WinnersMinReturnPct { get; set; }
    public string WinnersAvgReturnPct { get; set; }
    public string LosersMaxReturnPct { get; set; }
    public string LosersMinReturnPct { get; set; }
    public string LosersAvgReturnPct { get; set; }
    public string MaxDuration { get; set; }
    public string MinDuration { get; set; }
    public string AvgDuration { get; set; }
    public string MaxPositionValue { get; set; }
    public string MinPositionValue { get; set; }
    public string AvgPositionValue { get; set; }
    public string MaxProfit { get; set; }
    public string MinProfit { get; set; }
    public string AvgProfit { get; set; }
    public string MaxLoss { get; set; }
    public string MinLoss { get; set; }
    public string AvgLoss { get; set; }
    public double BattingAveragePercent { get; set; }
    public double WinLossRatio { get; set; }
    public double ExposurePercent { get; set; }
    /// <summary>
    /// Numeric, the same type as MaxDrawDownPercent in DrawDownResult.
    /// </summary>
    public double MaxDrawDownPercent { get; set; }
    public double SharpeRatio { get; set; }
    public double SortinoRatio { get; set; }

}
