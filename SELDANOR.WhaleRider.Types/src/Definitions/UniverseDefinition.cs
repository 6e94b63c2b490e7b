/*
 * Selects the tradable universe through optional filters: exchanges, security types, index
 * membership, sectors, explicit tickers to include and exclude, and a funds-only flag.
 */
using System;
using System.ComponentModel;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.Definitions;



[Description("Universe section")]
public class UniverseDefinition
{
    /// <summary>
    /// Five fields share order int.MaxValue, while MARKET_INDICES and SECTORS take 1 and 2.
    /// </summary>
    [SchemaField("EXCHANGES", SchemaStructureKind.SEQUENCE, required: false, order: int.MaxValue)]
    [Description("Allowed exchanges (e.g. NASDAQ, NYSE)")]
    public Exchange[]? Exchanges { get; set; }

    /// <summary>
    /// Exchanges and SecurityTypes have no initializer, so an unset one is null. MarketIndices,
    /// Sectors, Tickers and ExcludeTickers start as empty arrays, although they can still be set to
    /// null.
    /// </summary>
    [SchemaField("SECURITY_TYPES", SchemaStructureKind.SEQUENCE, required: false, order: int.MaxValue)]
    [Description("Security types (STOCK, ETF, FUND, etc.)")]
    public Security[]? SecurityTypes { get; set; }

    [SchemaField("MARKET_INDICES", SchemaStructureKind.SEQUENCE, required: false, order: 1)]
    [Description("Index membership filter (NASDAQ100, SP500, DOW_JONES, etc.)")]
    public MarketIndex[]? MarketIndices { get; set; } = Array.Empty<MarketIndex>();

    [SchemaField("SECTORS", SchemaStructureKind.SEQUENCE, required: false, order: 2)]
    [Description("Limit to specific sectors")]
    public Sector[]? Sectors { get; set; } = Array.Empty<Sector>();


    [SchemaField("TICKERS", SchemaStructureKind.SEQUENCE, required: false, order: int.MaxValue)]
    [Description("Explicit tickers to include")]
    public string[]? Tickers { get; set; } = Array.Empty<string>();

    [SchemaField("EXCLUDE_TICKERS", SchemaStructureKind.SEQUENCE, required: false, order: int.MaxValue)]
    [Description("Explicit tickers to exclude")]
    public string[]? ExcludeTickers { get; set; } = Array.Empty<string>();

    /// <summary>
    /// A nullable bool, so an unset flag (null) is distinct from an explicit false.
    /// </summary>
    [SchemaField("IS_FUND", SchemaStructureKind.SCALAR, required: false, order: int.MaxValue)]
    [Description("If true, limits selection to funds only")]
    public bool? IsFund { get; set; }
}
