using System.ComponentModel;

/// <summary>
/// Represents the direction of a candlestick (bullish or bearish)
/// </summary>
public enum CandleDirection
{
    /// <summary>
    /// Matches candles where the close price is greater than the open price
    /// </summary>
    [Description("Matches candles where the close price is greater than the open price")]
    Bullish,

    /// <summary>
    /// Matches candles where the close price is lower than the open price
    /// </summary>
    [Description("Matches candles where the close price is lower than the open price")]
    Bearish
}
