/*
 * Carries one balance-sheet report for a ticker as a time event. The base constructor receives the
 * exchange, ticker and occurrence time, and this class adds the filing's identifying strings and
 * fifty-three nullable whole-number line items. Each line item carries a SchemaField attribute
 * that names it after the property as a scalar at the default precedence, a DataMember order, and
 * a Description label. The class holds values exactly as they are set and does no arithmetic, so
 * subtotals and totals are stored apart from their parts and nothing checks that they agree.
 */
using SELDANOR.Framework.Common.Types;
using SELDANOR.WhaleRider.Types.Definitions;
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace SELDANOR.WhaleRider.Types.RunTime
{
    /// <summary>
    /// Exchange, ticker and time fields come from TimeEventBaseDto. The identity strings below are
    /// plain strings, so FilingDate, AcceptedDate and FiscalYear are never parsed or validated by
    /// this class.
    /// </summary>
    public class BalanceSheetEventDto : TimeEventBaseDto, IStatementEvent
    {
        /// <summary>
        /// Runs only the base parameterless constructor and sets nothing here, so every line item
        /// starts as null and every string as null.
        /// </summary>
        public BalanceSheetEventDto() : base()
        {
            
        }
        
        /// <summary>
        /// Passes exchange, ticker and occurAt to the base unchanged. No line item is set, so the
        /// caller fills the properties afterwards.
        /// </summary>
        public BalanceSheetEventDto(Exchange exchange, string ticker, DateTime occurAt) : base(exchange, ticker, occurAt)
        {

        }

        /// <summary>
        /// Date and ReportedCurrency take explicit orders 3 and 4. The next five strings have
        /// DataMember with no Order, and the numeric items resume at order 23.
        /// </summary>
        [DataMember(Order = 3)]
        public string Date { get; set; }

        [DataMember(Order = 4)]
        public string ReportedCurrency { get; set; }

        /// <summary>
        /// Cik, FilingDate, AcceptedDate, FiscalYear and Period have no SchemaField attribute, so
        /// unlike the line items they carry no schema name, kind or required flag.
        /// </summary>
        [DataMember] public string Cik { get; set; }

        [DataMember] public string FilingDate { get; set; }

        [DataMember] public string AcceptedDate { get; set; }

        [DataMember] public string FiscalYear { get; set; }

        [DataMember] public string Period { get; set; }

        /// <summary>
        /// The value is nullable, so a missing figure stays null instead of reading as 0. The
        /// attribute's isRequired defaults to true, so each line item is marked required even
        /// though its value may be null, and IsNullableRequired stays false.
        /// </summary>
        [SchemaField(nameof(CashAndCashEquivalents), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 23), Description("Cash and Cash Equivalents")]
        public long? CashAndCashEquivalents { get; set; }

        [SchemaField(nameof(ShortTermInvestments), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 24), Description("Short Term Investments")]
        public long? ShortTermInvestments { get; set; }

        /// <summary>
        /// This is stored as given, not summed: setting CashAndCashEquivalents to 100 and
        /// ShortTermInvestments to 50 leaves this property null until something assigns it.
        /// </summary>
        [SchemaField(nameof(CashAndShortTermInvestments), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 25), Description("Cash and Short Term Investments")]
        public long? CashAndShortTermInvestments { get; set; }

        [SchemaField(nameof(NetReceivables), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 26), Description("Net Receivables")]
        public long? NetReceivables { get; set; }

        [SchemaField(nameof(AccountsReceivables), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 27), Description("Accounts Receivables")]
        public long? AccountsReceivables { get; set; }

        [SchemaField(nameof(OtherReceivables), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 28), Description("Other Receivables")]
        public long? OtherReceivables { get; set; }

        [SchemaField(nameof(Inventory), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 29), Description("Inventory")]
        public long? Inventory { get; set; }

        [SchemaField(nameof(Prepaids), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 30), Description("Prepaids")]
        public long? Prepaids { get; set; }

        [SchemaField(nameof(OtherCurrentAssets), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 31), Description("Other Current Assets")]
        public long? OtherCurrentAssets { get; set; }

        /// <summary>
        /// This is another stored subtotal; no code here adds up the current-asset items declared
        /// above it.
        /// </summary>
        [SchemaField(nameof(TotalCurrentAssets), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 32), Description("Total Current Assets")]
        public long? TotalCurrentAssets { get; set; }

        [SchemaField(nameof(PropertyPlantEquipmentNet), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 33), Description("Property Plant Equipment (Net)")]
        public long? PropertyPlantEquipmentNet { get; set; }

        [SchemaField(nameof(Goodwill), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 34), Description("Goodwill")]
        public long? Goodwill { get; set; }

        [SchemaField(nameof(IntangibleAssets), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 35), Description("Intangible Assets")]
        public long? IntangibleAssets { get; set; }

        /// <summary>
        /// The combined figure is kept apart from Goodwill and IntangibleAssets, so it can be
        /// present while either part is null, or the reverse.
        /// </summary>
        [SchemaField(nameof(GoodwillAndIntangibleAssets), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 36), Description("Goodwill and Intangible Assets")]
        public long? GoodwillAndIntangibleAssets { get; set; }

        [SchemaField(nameof(LongTermInvestments), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 37), Description("Long Term Investments")]
        public long? LongTermInvestments { get; set; }

        [SchemaField(nameof(TaxAssets), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 38), Description("Tax Assets")]
        public long? TaxAssets { get; set; }

        [SchemaField(nameof(OtherNonCurrentAssets), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 39), Description("Other Non-Current Assets")]
        public long? OtherNonCurrentAssets { get; set; }

        [SchemaField(nameof(TotalNonCurrentAssets), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 40), Description("Total Non-Current Assets")]
        public long? TotalNonCurrentAssets { get; set; }

        [SchemaField(nameof(OtherAssets), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 41), Description("Other Assets")]
        public long? OtherAssets { get; set; }

        /// <summary>
        /// The value is not derived from its parts: TotalCurrentAssets of 300 and
        /// TotalNonCurrentAssets of 700 do not make this 1000 unless the producer sets it to 1000.
        /// </summary>
        [SchemaField(nameof(TotalAssets), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 42), Description("Total Assets")]
        public long? TotalAssets { get; set; }

        /// <summary>
        /// Liability items run from order 43 up to TotalLiabilities at 61, continuing the same
        /// one-step order sequence as the asset items.
        /// </summary>
        [SchemaField(nameof(TotalPayables), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 43), Description("Total Payables")]
        public long? TotalPayables { get; set; }

        [SchemaField(nameof(AccountPayables), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 44), Description("Account Payables")]
        public long? AccountPayables { get; set; }

        [SchemaField(nameof(OtherPayables), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 45), Description("Other Payables")]
        public long? OtherPayables { get; set; }

        [SchemaField(nameof(AccruedExpenses), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 46), Description("Accrued Expenses")]
        public long? AccruedExpenses { get; set; }

        [SchemaField(nameof(ShortTermDebt), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 47), Description("Short Term Debt")]
        public long? ShortTermDebt { get; set; }

        [SchemaField(nameof(CapitalLeaseObligationsCurrent), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 48), Description("Capital Lease Obligations (Current)")]
        public long? CapitalLeaseObligationsCurrent { get; set; }

        [SchemaField(nameof(TaxPayables), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 49), Description("Tax Payables")]
        public long? TaxPayables { get; set; }

        [SchemaField(nameof(DeferredRevenue), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 50), Description("Deferred Revenue")]
        public long? DeferredRevenue { get; set; }

        [SchemaField(nameof(OtherCurrentLiabilities), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 51), Description("Other Current Liabilities")]
        public long? OtherCurrentLiabilities { get; set; }

        [SchemaField(nameof(TotalCurrentLiabilities), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 52), Description("Total Current Liabilities")]
        public long? TotalCurrentLiabilities { get; set; }

        [SchemaField(nameof(LongTermDebt), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 53), Description("Long Term Debt")]
        public long? LongTermDebt { get; set; }

        [SchemaField(nameof(CapitalLeaseObligationsNonCurrent), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 54), Description("Capital Lease Obligations (Non-Current)")]
        public long? CapitalLeaseObligationsNonCurrent { get; set; }

        [SchemaField(nameof(DeferredRevenueNonCurrent), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 55), Description("Deferred Revenue (Non-Current)")]
        public long? DeferredRevenueNonCurrent { get; set; }

        [SchemaField(nameof(DeferredTaxLiabilitiesNonCurrent), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 56), Description("Deferred Tax Liabilities (Non-Current)")]
        public long? DeferredTaxLiabilitiesNonCurrent { get; set; }

        [SchemaField(nameof(OtherNonCurrentLiabilities), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 57), Description("Other Non-Current Liabilities")]
        public long? OtherNonCurrentLiabilities { get; set; }

        [SchemaField(nameof(TotalNonCurrentLiabilities), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 58), Description("Total Non-Current Liabilities")]
        public long? TotalNonCurrentLiabilities { get; set; }

        [SchemaField(nameof(OtherLiabilities), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 59), Description("Other Liabilities")]
        public long? OtherLiabilities { get; set; }

        /// <summary>
        /// This sits beside the current and non-current lease properties at orders 48 and 54, and
        /// no code here makes it their sum.
        /// </summary>
        [SchemaField(nameof(CapitalLeaseObligations), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 60), Description("Capital Lease Obligations")]
        public long? CapitalLeaseObligations { get; set; }

        [SchemaField(nameof(TotalLiabilities), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 61), Description("Total Liabilities")]
        public long? TotalLiabilities { get; set; }

        /// <summary>
        /// Equity items run from order 62 to 72. The class does not enforce sign conventions, such
        /// as whether TreasuryStock is stored as a negative amount.
        /// </summary>
        [SchemaField(nameof(TreasuryStock), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 62), Description("Treasury Stock")]
        public long? TreasuryStock { get; set; }

        [SchemaField(nameof(PreferredStock), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 63), Description("Preferred Stock")]
        public long? PreferredStock { get; set; }

        [SchemaField(nameof(CommonStock), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 64), Description("Common Stock")]
        public long? CommonStock { get; set; }

        [SchemaField(nameof(RetainedEarnings), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 65), Description("Retained Earnings")]
        public long? RetainedEarnings { get; set; }

        [SchemaField(nameof(AdditionalPaidInCapital), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 66), Description("Additional Paid-in Capital")]
        public long? AdditionalPaidInCapital { get; set; }

        [SchemaField(nameof(AccumulatedOtherComprehensiveIncomeLoss), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 67), Description("Accumulated Other Comprehensive Income / Loss")]
        public long? AccumulatedOtherComprehensiveIncomeLoss { get; set; }

        [SchemaField(nameof(OtherTotalStockholdersEquity), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 68), Description("Other Total Stockholders Equity")]
        public long? OtherTotalStockholdersEquity { get; set; }

        /// <summary>
        /// TotalStockholdersEquity and TotalEquity are separate stored values, and MinorityInterest
        /// at order 71 is not added into either of them here.
        /// </summary>
        [SchemaField(nameof(TotalStockholdersEquity), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 69), Description("Total Stockholders Equity")]
        public long? TotalStockholdersEquity { get; set; }

        [SchemaField(nameof(TotalEquity), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 70), Description("Total Equity")]
        public long? TotalEquity { get; set; }

        [SchemaField(nameof(MinorityInterest), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 71), Description("Minority Interest")]
        public long? MinorityInterest { get; set; }

        /// <summary>
        /// The balancing total is stored as well. Nothing compares it with TotalAssets, so a
        /// mismatch between the two passes through unchanged.
        /// </summary>
        [SchemaField(nameof(TotalLiabilitiesAndTotalEquity), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 72), Description("Total Liabilities and Equity")]
        public long? TotalLiabilitiesAndTotalEquity { get; set; }

        [SchemaField(nameof(TotalInvestments), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 73), Description("Total Investments")]
        public long? TotalInvestments { get; set; }

        /// <summary>
        /// This is stored independently of ShortTermDebt and LongTermDebt at orders 47 and 53.
        /// </summary>
        [SchemaField(nameof(TotalDebt), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 74), Description("Total Debt")]
        public long? TotalDebt { get; set; }

        /// <summary>
        /// The value is held as reported, not computed from TotalDebt and the cash fields, and as a
        /// long? it can carry a negative figure.
        /// </summary>
        [SchemaField(nameof(NetDebt), SchemaStructureKind.SCALAR, precedence: int.MaxValue)]
        [DataMember(Order = 75), Description("Net Debt")]
        public long? NetDebt { get; set; }
    }
}
