using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.Definitions;

using System.ComponentModel;

/// <summary>
/// HAMMER covers both wick directions, and DRAGONFLY also covers the gravestone form, so each
/// member matches either orientation.
/// </summary>
public enum CandlePattern
{
    /// <summary>
    /// Doji candlestick (very small or non-existent body)
    /// </summary>
    [Description("A candlestick with very small or no body, indicating indecision")]
    [FieldPrecedence(1)]
    DOJI,

    /// <summary>
    /// Marubozu candlestick (no wicks)
    /// </summary>
    [Description("A candlestick with no wicks, showing strong directional conviction")]
    [FieldPrecedence(2)]
    MARUBOZU,

    /// <summary>
    /// Hammer candlestick (long lower wick, small body at top)
    /// </summary>
    [Description("A candlestick with a small body and long lower wick (bullish hammer) or long upper wick (shooting star)")]
    [FieldPrecedence(3)]
    HAMMER,

    /// <summary>
    /// Dragonfly Doji candlestick (long lower wick, very small body at top)
    /// </summary>
    [Description("A doji with long lower wick (dragonfly) or long upper wick (gravestone), indicating potential reversal")]
    [FieldPrecedence(4)]
    DRAGONFLY
}
