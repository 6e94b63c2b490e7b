using System.ComponentModel;
using SELDANOR.Framework.Common.Types;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.Definitions;

#region Exchange
/// <summary>
/// Supported stock exchanges and trading session types
/// </summary>
public enum Exchange
{
    /// <summary>
    /// Values start at 1, so an unset Exchange (0) matches no member. The EnumAlias is the exact
    /// external code for the exchange.
    /// </summary>
    [Description("New York Stock Exchange")]
    [FieldPrecedence(1)]
    [EnumAlias("NYSE")]
    NYSE = 1,

    [Description("NASDAQ Stock Exchange")]
    [FieldPrecedence(2)]
    [EnumAlias("NASDAQ")]
    NASDAQ = 2,

    /// <summary>
    /// The alias stays "AMEX", as stored and exchanged, even though the description names the
    /// exchange NYSE American.
    /// </summary>
    [Description("American Stock Exchange (NYSE American)")]
    [FieldPrecedence(3)]
    [EnumAlias("AMEX")]
    AMEX = 3,
}

#endregion

#region Trading

/// <summary>
/// Trading session phases during a regular market day
/// </summary>
public enum ExchangeTradingSession
{
    /// <summary>
    /// Outside of all trading sessions
    /// </summary>
    [Description("Outside of all trading sessions")]
    [FieldPrecedence(1)]
    OUT_OF_TRADING_HOURS,

    /// <summary>
    /// Exchange pre-market trading session
    /// </summary>
    [Description("Exchange pre-market trading session")]
    [FieldPrecedence(2)]
    PRE_MARKET_HOURS,

    /// <summary>
    /// Primary exchange market trading session
    /// </summary>
    [Description("Primary exchange market trading session")]
    [FieldPrecedence(3)]
    MARKET_HOURS,

    /// <summary>
    /// Exchange after-hours trading session
    /// </summary>
    [Description("Exchange after-hours trading session")]
    [FieldPrecedence(4)]
    AFTER_HOURS
}
#endregion
