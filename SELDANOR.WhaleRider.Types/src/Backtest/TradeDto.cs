/*
 * Describes one trade. Entry time and price are required, while exit time and price are nullable,
 * so a trade can be recorded without an exit.
 */
using SELDANOR.WhaleRider.Types.Definitions;

namespace SELDANOR.WhaleRider.Types.Backtest;

public class TradeDto
{
    public TradeSide TradeSide { get; set; }
    public string Ticker { get; set; }
    public DateTime EnteredAt { get; set;}  
    public double EnterPrice { get; set;}  
    public DateTime? ExitedAt { get; set;}  
    public double? ExitPrice { get; set;}  
    
    public long Size { get; set;}
    
}
