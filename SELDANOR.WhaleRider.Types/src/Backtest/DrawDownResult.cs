/*
 * Pairs a period's first day with its maximum drawdown percentage.
 */
namespace SELDANOR.WhaleRider.Types.Backtest;

public class DrawDownResult
{   
    public DateTime FirstDayOfPeriodDateTime { get; set; }
    public double MaxDrawDownPercent { get; set; }

   
}
