/*
 * Holds one income statement for a ticker as a plain data object. The base TimeEventBaseDto
 * carries the exchange, ticker and occurrence time, and this class adds filing metadata plus the
 * statement's line items. Each line item is tagged with a SchemaField name and a Description,
 * while the metadata strings carry neither. Nothing here computes or validates a value: every
 * property keeps exactly what a caller sets.
 */
using System;
using System.ComponentModel;
using System.Linq;

using SELDANOR.Framework.Common.Types;

using SELDANOR.WhaleRider.Types.Definitions;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.RunTime
{
    public class IncomeEventDto : TimeEventBaseDto, IStatementEvent
    {
        /// <summary>
        /// Lets an instance be built empty and then filled through the setters.
        /// </summary>
        public IncomeEventDto() : base() { }
        /// <summary>
        /// Passes exchange, ticker and occurrence time straight to the base constructor, and every
        /// statement property starts out null.
        /// </summary>
        public IncomeEventDto(Exchange exchange, string ticker, DateTime occurAt) : base(exchange, ticker, occurAt) { }


        /// <summary>
        /// The dates and fiscal year are kept as strings, so no parsing or format check happens
        /// here, and callers that compare or sort them must parse them first.
        /// </summary>
        public string Date { get; set; }
        public string ReportedCurrency { get; set; }
        public string Cik { get; set; }
        public string FilingDate { get; set; }
        public string AcceptedDate { get; set; }
        public string FiscalYear { get; set; }
        public string Period { get; set; }


        /// <summary>
        /// Line items are nullable longs, so a figure that was never supplied stays null and can be
        /// told apart from a reported zero: an unset Revenue reads as null, not 0.
        /// </summary>
        [SchemaField("Revenue")]
        [Description("Revenue")]
        public long? Revenue { get; set; }

        [SchemaField("CostOfRevenue")]
        [Description("Cost of Revenue")]
        public long? CostOfRevenue { get; set; }

        /// <summary>
        /// GrossProfit is stored as given and is not derived from or checked against Revenue and
        /// CostOfRevenue.
        /// </summary>
        [SchemaField("GrossProfit")]
        [Description("Gross Profit")]
        public long? GrossProfit { get; set; }

        [SchemaField("ResearchAndDevelopmentExpenses")]
        [Description("Research and Development Expenses")]
        public long? ResearchAndDevelopmentExpenses { get; set; }

        [SchemaField("GeneralAndAdministrativeExpenses")]
        [Description("General and Administrative Expenses")]
        public long? GeneralAndAdministrativeExpenses { get; set; }

        [SchemaField("SellingAndMarketingExpenses")]
        [Description("Selling and Marketing Expenses")]
        public long? SellingAndMarketingExpenses { get; set; }

        /// <summary>
        /// This combined figure is kept apart from the general, administrative, selling and
        /// marketing items above and is not summed from them.
        /// </summary>
        [SchemaField("SellingGeneralAndAdministrativeExpenses")]
        [Description("Selling, General and Administrative Expenses")]
        public long? SellingGeneralAndAdministrativeExpenses { get; set; }

        [SchemaField("OtherExpenses")]
        [Description("Other Expenses")]
        public long? OtherExpenses { get; set; }

        [SchemaField("OperatingExpenses")]
        [Description("Operating Expenses")]
        public long? OperatingExpenses { get; set; }

        [SchemaField("CostAndExpenses")]
        [Description("Cost and Expenses")]
        public long? CostAndExpenses { get; set; }

        [SchemaField("NetInterestIncome")]
        [Description("Net Interest Income")]
        public long? NetInterestIncome { get; set; }

        [SchemaField("InterestIncome")]
        [Description("Interest Income")]
        public long? InterestIncome { get; set; }

        [SchemaField("InterestExpense")]
        [Description("Interest Expense")]
        public long? InterestExpense { get; set; }

        [SchemaField("DepreciationAndAmortization")]
        [Description("Depreciation and Amortization")]
        public long? DepreciationAndAmortization { get; set; }

        [SchemaField("Ebitda")]
        [Description("EBITDA")]
        public long? Ebitda { get; set; }

        [SchemaField("Ebit")]
        [Description("EBIT")]
        public long? Ebit { get; set; }

        [SchemaField("NonOperatingIncomeExcludingInterest")]
        [Description("Non-Operating Income (Excluding Interest)")]
        public long? NonOperatingIncomeExcludingInterest { get; set; }

        [SchemaField("OperatingIncome")]
        [Description("Operating Income")]
        public long? OperatingIncome { get; set; }

        [SchemaField("TotalOtherIncomeExpensesNet")]
        [Description("Total Other Income/Expenses Net")]
        public long? TotalOtherIncomeExpensesNet { get; set; }

        [SchemaField("IncomeBeforeTax")]
        [Description("Income Before Tax")]
        public long? IncomeBeforeTax { get; set; }

        [SchemaField("IncomeTaxExpense")]
        [Description("Income Tax Expense")]
        public long? IncomeTaxExpense { get; set; }

        [SchemaField("NetIncomeFromContinuingOperations")]
        [Description("Net Income from Continuing Operations")]
        public long? NetIncomeFromContinuingOperations { get; set; }

        [SchemaField("NetIncomeFromDiscontinuedOperations")]
        [Description("Net Income from Discontinued Operations")]
        public long? NetIncomeFromDiscontinuedOperations { get; set; }

        [SchemaField("OtherAdjustmentsToNetIncome")]
        [Description("Other Adjustments to Net Income")]
        public long? OtherAdjustmentsToNetIncome { get; set; }

        /// <summary>
        /// NetIncome, NetIncomeDeductions and BottomLineNetIncome are independent setters, and none
        /// is computed from the others or from the tax and operations lines above.
        /// </summary>
        [SchemaField("NetIncome")]
        [Description("Net Income")]
        public long? NetIncome { get; set; }

        [SchemaField("NetIncomeDeductions")]
        [Description("Net Income Deductions")]
        public long? NetIncomeDeductions { get; set; }

        [SchemaField("BottomLineNetIncome")]
        [Description("Bottom Line Net Income")]
        public long? BottomLineNetIncome { get; set; }

        /// <summary>
        /// EPS values are nullable doubles rather than longs because per-share figures are
        /// fractional, for example 1.25.
        /// </summary>
        [SchemaField("Eps")]
        [Description("EPS")]
        public double? Eps { get; set; }

        [SchemaField("EpsDiluted")]
        [Description("EPS Diluted")]
        public double? EpsDiluted { get; set; }

        /// <summary>
        /// Share counts go back to nullable longs, and the diluted count sits in
        /// WeightedAverageShsOutDil alongside EpsDiluted.
        /// </summary>
        [SchemaField("WeightedAverageShsOut")]
        [Description("Weighted Average Shares Outstanding")]
        public long? WeightedAverageShsOut { get; set; }

        [SchemaField("WeightedAverageShsOutDil")]
        [Description("Weighted Average Shares Outstanding (Diluted)")]
        public long? WeightedAverageShsOutDil { get; set; }
    }
}
