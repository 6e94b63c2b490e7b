/*
 * Holds one cash flow statement for a ticker on an exchange as a time event. The three-argument
 * constructor hands exchange, ticker and occurAt to TimeEventBaseDto, and callers then set the
 * statement lines through properties. Filing and identifying details are plain strings. Each
 * statement line is a nullable long tagged with a SchemaField of the same name, a scalar kind, and
 * a readable Description. No member computes or checks any value, so totals and subtotals are kept
 * exactly as assigned.
 */
using SELDANOR.Framework.Common.Types.Dtos;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Types.Definitions;
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.RunTime;
public class CashFlowEventDto : TimeEventBaseDto, IStatementEvent, ITickerEvent, IEvent
{
    /// <summary>
    /// Leaves every property declared here at its default: strings and amounts are null, so nothing
    /// is filled in until callers assign it.
    /// </summary>
    public CashFlowEventDto()
    {
    }
    /// <summary>
    /// Passes exchange, ticker and occurAt straight to the base constructor and touches no
    /// statement property, so every amount starts as null.
    /// </summary>
    public CashFlowEventDto(Exchange exchange, string ticker, DateTime occurAt) : base(exchange, ticker, occurAt)
    {
    }

    /// <summary>
    /// Date, FilingDate, AcceptedDate, FiscalYear and Period are unparsed strings, separate from
    /// the DateTime occurAt given to the base. Nothing here checks their format or that they agree
    /// with occurAt.
    /// </summary>
    public string Date { get; set; }
    public string ReportedCurrency { get; set; }
    public string Cik { get; set; }
    public string FilingDate { get; set; }
    public string AcceptedDate { get; set; }
    public string FiscalYear { get; set; }
    public string Period { get; set; }

    /// <summary>
    /// Amounts are long? rather than long, so a line the source left out stays null and can be told
    /// apart from a reported 0. Arithmetic on them is lifted: NetIncome null plus 5 gives null, not
    /// 5. The SchemaField string repeats the property name, so renaming one without the other makes
    /// them differ.
    /// </summary>
    [SchemaField("NetIncome", SchemaStructureKind.SCALAR)]
    [Description("Net Income")]
    public long? NetIncome { get; set; }

    [SchemaField("DepreciationAndAmortization", SchemaStructureKind.SCALAR)]
    [Description("Depreciation and Amortization")]
    public long? DepreciationAndAmortization { get; set; }

    [SchemaField("DeferredIncomeTax", SchemaStructureKind.SCALAR)]
    [Description("Deferred Income Tax")]
    public long? DeferredIncomeTax { get; set; }

    [SchemaField("StockBasedCompensation", SchemaStructureKind.SCALAR)]
    [Description("Stock Based Compensation")]
    public long? StockBasedCompensation { get; set; }

    [SchemaField("ChangeInWorkingCapital", SchemaStructureKind.SCALAR)]
    [Description("Change in Working Capital")]
    public long? ChangeInWorkingCapital { get; set; }

    [SchemaField("AccountsReceivables", SchemaStructureKind.SCALAR)]
    [Description("Accounts Receivables")]
    public long? AccountsReceivables { get; set; }

    [SchemaField("Inventory", SchemaStructureKind.SCALAR)]
    [Description("Inventory")]
    public long? Inventory { get; set; }

    [SchemaField("AccountsPayables", SchemaStructureKind.SCALAR)]
    [Description("Accounts Payables")]
    public long? AccountsPayables { get; set; }

    [SchemaField("OtherWorkingCapital", SchemaStructureKind.SCALAR)]
    [Description("Other Working Capital")]
    public long? OtherWorkingCapital { get; set; }

    [SchemaField("OtherNonCashItems", SchemaStructureKind.SCALAR)]
    [Description("Other Non-Cash Items")]
    public long? OtherNonCashItems { get; set; }

    /// <summary>
    /// This total is stored on its own, not summed from the lines above. If a source sends
    /// NetIncome 100 and DepreciationAndAmortization 20 but a total of 150, the object keeps 150.
    /// </summary>
    [SchemaField("NetCashProvidedByOperatingActivities", SchemaStructureKind.SCALAR)]
    [Description("Net Cash Provided by Operating Activities")]
    public long? NetCashProvidedByOperatingActivities { get; set; }

    [SchemaField("InvestmentsInPropertyPlantAndEquipment", SchemaStructureKind.SCALAR)]
    [Description("Investments in Property Plant and Equipment")]
    public long? InvestmentsInPropertyPlantAndEquipment { get; set; }

    [SchemaField("AcquisitionsNet", SchemaStructureKind.SCALAR)]
    [Description("Acquisitions Net")]
    public long? AcquisitionsNet { get; set; }

    [SchemaField("PurchasesOfInvestments", SchemaStructureKind.SCALAR)]
    [Description("Purchases of Investments")]
    public long? PurchasesOfInvestments { get; set; }

    [SchemaField("SalesMaturitiesOfInvestments", SchemaStructureKind.SCALAR)]
    [Description("Sales/Maturities of Investments")]
    public long? SalesMaturitiesOfInvestments { get; set; }

    [SchemaField("OtherInvestingActivities", SchemaStructureKind.SCALAR)]
    [Description("Other Investing Activities")]
    public long? OtherInvestingActivities { get; set; }

    /// <summary>
    /// Like the operating total, the investing total is independent of the investing lines above
    /// it, and no code reconciles them.
    /// </summary>
    [SchemaField("NetCashProvidedByInvestingActivities", SchemaStructureKind.SCALAR)]
    [Description("Net Cash Provided by Investing Activities")]
    public long? NetCashProvidedByInvestingActivities { get; set; }

    [SchemaField("NetDebtIssuance", SchemaStructureKind.SCALAR)]
    [Description("Net Debt Issuance")]
    public long? NetDebtIssuance { get; set; }

    [SchemaField("LongTermNetDebtIssuance", SchemaStructureKind.SCALAR)]
    [Description("Long Term Net Debt Issuance")]
    public long? LongTermNetDebtIssuance { get; set; }

    [SchemaField("ShortTermNetDebtIssuance", SchemaStructureKind.SCALAR)]
    [Description("Short Term Net Debt Issuance")]
    public long? ShortTermNetDebtIssuance { get; set; }

    [SchemaField("NetStockIssuance", SchemaStructureKind.SCALAR)]
    [Description("Net Stock Issuance")]
    public long? NetStockIssuance { get; set; }

    [SchemaField("NetCommonStockIssuance", SchemaStructureKind.SCALAR)]
    [Description("Net Common Stock Issuance")]
    public long? NetCommonStockIssuance { get; set; }

    [SchemaField("CommonStockIssuance", SchemaStructureKind.SCALAR)]
    [Description("Common Stock Issuance")]
    public long? CommonStockIssuance { get; set; }

    [SchemaField("CommonStockRepurchased", SchemaStructureKind.SCALAR)]
    [Description("Common Stock Repurchased")]
    public long? CommonStockRepurchased { get; set; }

    [SchemaField("NetPreferredStockIssuance", SchemaStructureKind.SCALAR)]
    [Description("Net Preferred Stock Issuance")]
    public long? NetPreferredStockIssuance { get; set; }

    [SchemaField("NetDividendsPaid", SchemaStructureKind.SCALAR)]
    [Description("Net Dividends Paid")]
    public long? NetDividendsPaid { get; set; }

    [SchemaField("CommonDividendsPaid", SchemaStructureKind.SCALAR)]
    [Description("Common Dividends Paid")]
    public long? CommonDividendsPaid { get; set; }

    [SchemaField("PreferredDividendsPaid", SchemaStructureKind.SCALAR)]
    [Description("Preferred Dividends Paid")]
    public long? PreferredDividendsPaid { get; set; }

    [SchemaField("OtherFinancingActivities", SchemaStructureKind.SCALAR)]
    [Description("Other Financing Activities")]
    public long? OtherFinancingActivities { get; set; }

    /// <summary>
    /// The financing total is also assigned directly; it is never derived from the issuance,
    /// repurchase and dividend lines above.
    /// </summary>
    [SchemaField("NetCashProvidedByFinancingActivities", SchemaStructureKind.SCALAR)]
    [Description("Net Cash Provided by Financing Activities")]
    public long? NetCashProvidedByFinancingActivities { get; set; }

    [SchemaField("EffectOfForexChangesOnCash", SchemaStructureKind.SCALAR)]
    [Description("Effect of Forex Changes on Cash")]
    public long? EffectOfForexChangesOnCash { get; set; }

    /// <summary>
    /// NetChangeInCash, CashAtEndOfPeriod and CashAtBeginningOfPeriod are independent fields. No
    /// code checks that end equals beginning plus change, for example 40 + 10 = 50.
    /// </summary>
    [SchemaField("NetChangeInCash", SchemaStructureKind.SCALAR)]
    [Description("Net Change in Cash")]
    public long? NetChangeInCash { get; set; }

    [SchemaField("CashAtEndOfPeriod", SchemaStructureKind.SCALAR)]
    [Description("Cash at End of Period")]
    public long? CashAtEndOfPeriod { get; set; }

    [SchemaField("CashAtBeginningOfPeriod", SchemaStructureKind.SCALAR)]
    [Description("Cash at Beginning of Period")]
    public long? CashAtBeginningOfPeriod { get; set; }

    /// <summary>
    /// OperatingCashFlow sits beside NetCashProvidedByOperatingActivities as a separate field.
    /// FreeCashFlow below is not computed from it and CapitalExpenditure; each holds whatever value
    /// was assigned.
    /// </summary>
    [SchemaField("OperatingCashFlow", SchemaStructureKind.SCALAR)]
    [Description("Operating Cash Flow")]
    public long? OperatingCashFlow { get; set; }

    [SchemaField("CapitalExpenditure", SchemaStructureKind.SCALAR)]
    [Description("Capital Expenditure")]
    public long? CapitalExpenditure { get; set; }

    [SchemaField("FreeCashFlow", SchemaStructureKind.SCALAR)]
    [Description("Free Cash Flow")]
    public long? FreeCashFlow { get; set; }

    /// <summary>
    /// IncomeTaxesPaid and InterestPaid follow the same nullable pattern, where null means no value
    /// was supplied.
    /// </summary>
    [SchemaField("IncomeTaxesPaid", SchemaStructureKind.SCALAR)]
    [Description("Income Taxes Paid")]
    public long? IncomeTaxesPaid { get; set; }

    [SchemaField("InterestPaid", SchemaStructureKind.SCALAR)]
    [Description("Interest Paid")]
    public long? InterestPaid { get; set; }
}
