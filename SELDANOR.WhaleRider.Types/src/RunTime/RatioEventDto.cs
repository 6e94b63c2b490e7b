using System;
using System.ComponentModel;
using SELDANOR.WhaleRider.Types.Definitions;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.RunTime;

/// <summary>
/// Holds one set of financial ratios for a ticker. Every ratio is nullable, so null marks a figure
/// that was not delivered, as distinct from a real zero.
/// </summary>
public class RatioEventDto : TimeEventBaseDto
{
    /// <summary>
    /// Parameterless constructor for serializers and object initializers. It leaves Exchange,
    /// Ticker and the event time unset.
    /// </summary>
    public RatioEventDto()
    {
        
    }

    /// <summary>
    /// Exchange and symbol go to the base, which stores the symbol as Ticker; the ratio properties
    /// stay null until assigned.
    /// </summary>
    public RatioEventDto(Exchange exchange, string symbol, DateTime occurAt) : base(exchange, symbol, occurAt)
    {
        
    }
    
    
    /// <summary>
    /// Kept as text, not DateTime, so the value is stored exactly as received and is never parsed
    /// here.
    /// </summary>
    public string Date { get; set; }
    /// <summary>
    /// Fiscal year as text. Together with Period it identifies which report the ratios come from.
    /// </summary>
    public string FiscalYear { get; set; }
    /// <summary>
    /// Reporting period label as text. It is not checked against any fixed set of values here.
    /// </summary>
    public string Period { get; set; }
    /// <summary>
    /// Currency of the monetary per-share figures below. The pure ratios carry no currency.
    /// </summary>
    public string ReportedCurrency { get; set; }

    /// <summary>
    /// Bruttogewinnmarge. Sie misst den Anteil der Einnahmen, der nach Abzug der Kosten für verkaufte Waren (COGS) übrig bleibt. Eine hohe Bruttomarge weist auf gute Preisgestaltung, effizientes Kostenmanagement oder hohe Margen hin..
    /// </summary>
    [SchemaField("GrossProfitMargin", SchemaStructureKind.SCALAR)]
    [Description("Gross Profit Margin")]
    public double? GrossProfitMargin { get; set; }

    /// <summary>
    /// EBIT-Marge (Gewinn vor Zinsen und Steuern). Zeigt die operative Rentabilität vor Finanzierung und Steuern.
    /// </summary>
    [SchemaField("EbitMargin", SchemaStructureKind.SCALAR)]
    [Description("EBIT Margin")]
    public double? EbitMargin { get; set; }

    /// <summary>
    /// EBITDA-Marge (Gewinn vor Zinsen, Steuern, Abschreibungen und Amortisation). Misst das Kernbetriebsergebnis vor nicht zahlungswirksamen Belastungen.
    /// </summary>
    [SchemaField("EbitdaMargin", SchemaStructureKind.SCALAR)]
    [Description("EBITDA Margin")]
    public double? EbitdaMargin { get; set; }

    /// <summary>
    /// Operative Gewinnmarge. Ähnlich der EBIT-Marge, hebt das operative Ergebnis vor Steuern und Finanzierung hervor..
    /// </summary>
    [SchemaField("OperatingProfitMargin", SchemaStructureKind.SCALAR)]
    [Description("Operating Profit Margin")]
    public double? OperatingProfitMargin { get; set; }

    /// <summary>
    /// Gewinnmarge vor Steuern. Zeigt den Gewinn nach Abzug aller Kosten vor Steuern..
    /// </summary>
    [SchemaField("PretaxProfitMargin", SchemaStructureKind.SCALAR)]
    [Description("Pretax Profit Margin")]
    public double? PretaxProfitMargin { get; set; }

    /// <summary>
    /// Gewinnmarge der fortgesetzten Geschäftsbereiche. Konzentriert sich auf Gewinne aus Kernaktivitäten und schließt aufgegebene Operationen aus..
    /// </summary>
    [SchemaField("ContinuousOperationsProfitMargin", SchemaStructureKind.SCALAR)]
    [Description("Profit Margin (Continuing Operations)")]
    public double? ContinuousOperationsProfitMargin { get; set; }

    /// <summary>
    /// Nettogewinnmarge. Bestimmt die gesamte Rentabilität nach Abzug aller Kosten, einschließlich Steuern..
    /// </summary>
    [SchemaField("NetProfitMargin", SchemaStructureKind.SCALAR)]
    [Description("Net Profit Margin")]
    public double? NetProfitMargin { get; set; }

    /// <summary>
    /// Endgültige Gewinnmarge. Ähnlich wie bei der Nettogewinnmarge, wird jedoch häufig verwendet, um Nettogewinn als Prozentsatz der Einnahmen anzugeben..
    /// </summary>
    [SchemaField("BottomLineProfitMargin", SchemaStructureKind.SCALAR)]
    [Description("Bottom Line Profit Margin")]
    public double? BottomLineProfitMargin { get; set; }

    /// <summary>
    /// Forderungsumschlag. Gibt an, wie oft ein Unternehmen seine ausstehenden Kredite innerhalb eines Zeitraums einzieht.
    /// </summary>
    [SchemaField("ReceivablesTurnover", SchemaStructureKind.SCALAR)]
    [Description("Receivables Turnover")]
    public double? ReceivablesTurnover { get; set; }

    /// <summary>
    /// Verbindlichkeitenumschlag. Misst, wie oft ein Unternehmen im Laufe eines Zeitraums seine zu zahlenden Rechnungen bezahlt.
    /// </summary>
    [SchemaField("PayablesTurnover", SchemaStructureKind.SCALAR)]
    [Description("Payables Turnover")]
    public double? PayablesTurnover { get; set; }

    /// <summary>
    /// Bestandsumschlag. Gibt an, wie oft das Inventar im Laufe eines Zeitraums verkauft und ersetzt wird.
    /// </summary>
    [SchemaField("InventoryTurnover", SchemaStructureKind.SCALAR)]
    [Description("Inventory Turnover")]
    public double? InventoryTurnover { get; set; }

    /// <summary>
    /// Anlagenumschlag. Zeigt, wie effizient ein Unternehmen sein Anlagevermögen zur Umsatzgenerierung nutzt.
    /// </summary>
    [SchemaField("FixedAssetTurnover", SchemaStructureKind.SCALAR)]
    [Description("Fixed Asset Turnover")]
    public double? FixedAssetTurnover { get; set; }

        /// <summary>
    /// Asset-Turnover. Bewertet, wie effizient ein Unternehmen seine Vermögenswerte für den Umsatz nutzt.
    /// </summary>
    [SchemaField("AssetTurnover", SchemaStructureKind.SCALAR)]
    [Description("Asset Turnover")]
    public double? AssetTurnover { get; set; }

    /// <summary>
    /// Liquidität (Verhältnis des Umlaufvermögens zu den kurzfristigen Verbindlichkeiten). Bestimmt die Fähigkeit, die kurzfristigen Verbindlichkeiten mit verfügbaren Vermögenswerten zu decken.
    /// </summary>
    [SchemaField("CurrentRatio", SchemaStructureKind.SCALAR)]
    [Description("Current Ratio")]
    public double? CurrentRatio { get; set; }

    /// <summary>
    /// Schnelles Verhältnis. Konzentriert sich auf die höchstliquiden Vermögenswerte; schließt traditionell Bestände aus..
    /// </summary>
    [SchemaField("QuickRatio", SchemaStructureKind.SCALAR)]
    [Description("Quick Ratio")]
    public double? QuickRatio { get; set; }

    /// <summary>
    /// Bargeldquote. Bewertet die Fähigkeit, kurzfristige Schulden mit Barmitteln oder gleichwertigen Mitteln zu begleichen, unter Ausschluss anderer Vermögenswerte.
    /// </summary>
    [SchemaField("CashRatio", SchemaStructureKind.SCALAR)]
    [Description("Cash Ratio")]
    public double? CashRatio { get; set; }

    /// <summary>
    /// Bewertet die Fähigkeit eines Unternehmens, alle seine Schulden zu decken. Spiegelt die wirtschaftliche Stabilität auf lange Sicht wider..
    /// </summary>
    [SchemaField("SolvencyRatio", SchemaStructureKind.SCALAR)]
    [Description("Solvency Ratio")]
    public double? SolvencyRatio { get; set; }

    /// <summary>
    /// KGV-Verhältnis. Vergleicht den Aktienkurs eines Unternehmens mit seinem Gewinn pro Aktie.
    /// </summary>
    [SchemaField("PriceToEarningsRatio", SchemaStructureKind.SCALAR)]
    [Description("Price to Earnings (P/E)")]
    public double? PriceToEarningsRatio { get; set; }

    /// <summary>
    /// KGV-Wachstumsverhältnis (PEG). Berücksichtigt das Gewinnwachstum neben dem KGV zur Bewertung.
    /// </summary>
    [SchemaField("PriceToEarningsGrowthRatio", SchemaStructureKind.SCALAR)]
    [Description("PEG Ratio")]
    public double? PriceToEarningsGrowthRatio { get; set; }

    /// <summary>
    /// Prognose des PEG-Verhältnisses. Schätzt das zukünftige Wachstum ein, um die zukünftige Bewertung zu beurteilen..
    /// </summary>
    [SchemaField("ForwardPriceToEarningsGrowthRatio", SchemaStructureKind.SCALAR)]
    [Description("Forward PEG Ratio")]
    public double? ForwardPriceToEarningsGrowthRatio { get; set; }

    /// <summary>
    /// Kurs-Buchwert-Verhältnis. Vergleicht den Marktwert eines Unternehmens mit seinem Buchwert.
    /// </summary>
    [SchemaField("PriceToBookRatio", SchemaStructureKind.SCALAR)]
    [Description("Price to Book(P / B)")]
    public double? PriceToBookRatio { get; set; }

    /// <summary>
    /// Preis zu Verkaufserlösen. Bewertet den aktuellen Aktienkurs im Verhältnis zu den Verkaufserlösen pro Aktie..
    /// </summary>
    [SchemaField("PriceToSalesRatio", SchemaStructureKind.SCALAR)]
    [Description("Price to Sales (P/S)")]
    public double? PriceToSalesRatio { get; set; }

    /// <summary>
    /// Kurs-Cashflow-Verhältnis. Vergleicht den aktuellen Aktienkurs mit dem vom Unternehmen generierten freien Cashflow.
    /// </summary>
    [SchemaField("PriceToFreeCashFlowRatio", SchemaStructureKind.SCALAR)]
    [Description("Price to Free Cash Flow")]
    public double? PriceToFreeCashFlowRatio { get; set; }

    /// <summary>
    /// Kurs-Cashflow-Verhältnis aus operativer Tätigkeit. Vergleicht den Aktienkurs mit dem operativen Cashflow..
    /// </summary>
    [SchemaField("PriceToOperatingCashFlowRatio", SchemaStructureKind.SCALAR)]
    [Description("Price to Operating Cash Flow")]
    public double? PriceToOperatingCashFlowRatio { get; set; }

    /// <summary>
    /// Schuldenquote. Zeigt den Anteil der von einem Unternehmen zur Finanzierung seiner Vermögenswerte verwendeten Schulden..
    /// </summary>
    [SchemaField("DebtToAssetsRatio", SchemaStructureKind.SCALAR)]
    [Description("Debt to Assets")]
    public double? DebtToAssetsRatio { get; set; }

    /// <summary>
    /// Schulden-Eigenkapital-Verhältnis. Vergleicht die von einem Unternehmen genutzten Schulden mit Eigenkapital.
    /// </summary>
    [SchemaField("DebtToEquityRatio", SchemaStructureKind.SCALAR)]
    [Description("Debt to Equity")]
    public double? DebtToEquityRatio { get; set; }

    /// <summary>
    /// Schuldenkapitalquote. Bewertet den Anteil der gesamten finanzierten Schulden in Relation zum gesamten Kapital..
    /// </summary>
    [SchemaField("DebtToCapitalRatio", SchemaStructureKind.SCALAR)]
    [Description("Debt to Capital")]
    public double? DebtToCapitalRatio { get; set; }

    /// <summary>
    /// Langfristige Schulden im Verhältnis zum Kapital. Konzentriert sich auf langfristige Finanzierung im Verhältnis zum Gesamtkapital..
    /// </summary>
    [SchemaField("LongTermDebtToCapitalRatio", SchemaStructureKind.SCALAR)]
    [Description("Long-Term Debt to Capital")]
    public double? LongTermDebtToCapitalRatio { get; set; }

    /// <summary>
    /// Finanzielle Hebelwirkung. Vergleicht die Gesamtvermögenswerte mit dem Eigenkapital, was die Nutzung von Fremdfinanzierung widerspiegelt..
    /// </summary>
    [SchemaField("FinancialLeverageRatio", SchemaStructureKind.SCALAR)]
    [Description("Financial Leverage")]
    public double? FinancialLeverageRatio { get; set; }

    /// <summary>
    /// Umsatz des Working Capital. Bewertet die Effizienz, mit der ein Unternehmen sein Working Capital zur Generierung von Umsatz nutzt..
    /// </summary>
    [SchemaField("WorkingCapitalTurnoverRatio", SchemaStructureKind.SCALAR)]
    [Description("Working Capital Turnover")]
    public double? WorkingCapitalTurnoverRatio { get; set; }

    /// <summary>
    /// Operatives Cashflow-Verhältnis. Misst die Fähigkeit eines Unternehmens, seine kurzfristigen Verbindlichkeiten aus seinem operativen Cashflow zu decken.
    /// </summary>
    [SchemaField("OperatingCashFlowRatio", SchemaStructureKind.SCALAR)]
    [Description("Operating Cash Flow Ratio")]
    public double? OperatingCashFlowRatio { get; set; }

    /// <summary>
    /// Cashflow-Umsatzverhältnis. Bewertet den Anteil der Verkaufserlöse, der in den operativen Cashflow umgewandelt wird, was die operative Effizienz widerspiegelt.
    /// </summary>
    [SchemaField("OperatingCashFlowSalesRatio", SchemaStructureKind.SCALAR)]
    [Description("Operating Cash Flow to Sales")]
    public double? OperatingCashFlowSalesRatio { get; set; }

    /// <summary>
    /// Freier Cashflow im Verhältnis zum operativen Cashflow. Zeigt auf, wie viel des operativen Cashflows als freier Cashflow übrig bleibt, der nach dem Unterstützen des operativen Handelns verfügbar ist..
    /// </summary>
    [SchemaField("FreeCashFlowOperatingCashFlowRatio", SchemaStructureKind.SCALAR)]
    [Description("Free Cash Flow to Operating Cash Flow")]
    public double? FreeCashFlowOperatingCashFlowRatio { get; set; }

    /// <summary>
    /// Schuldendeckungsgrad. Misst die Fähigkeit eines Unternehmens, die nächsten Tilgungen und Zinszahlungen zu leisten.
    /// </summary>
    [SchemaField("DebtServiceCoverageRatio", SchemaStructureKind.SCALAR)]
    [Description("Debt Service Coverage Ratio")]
    public double? DebtServiceCoverageRatio { get; set; }

    /// <summary>
    /// Zinsdeckungsgrad. Beurteilt die Fähigkeit eines Unternehmens, seine Zinsen an Gläubiger zu zahlen.
    /// </summary>
    [SchemaField("InterestCoverageRatio", SchemaStructureKind.SCALAR)]
    [Description("Interest Coverage Ratio")]
    public double? InterestCoverageRatio { get; set; }

    /// <summary>
    /// Cashflow-Deckung. Misst die Fähigkeit, kurzfristige Schulden mit dem Cashflow aus laufender Geschäftstätigkeit zu zahlen.
    /// </summary>
    [SchemaField("ShortTermOperatingCashFlowCoverageRatio", SchemaStructureKind.SCALAR)]
    [Description("Short-Term Operating Cash Flow Coverage")]
    public double? ShortTermOperatingCashFlowCoverageRatio { get; set; }

    /// <summary>
    /// Operative Cashflow-Deckung. Bewertet die Fähigkeit des Cashflows aus der operativen Tätigkeit, die Schulden abzudecken.
    /// </summary>
    [SchemaField("OperatingCashFlowCoverageRatio", SchemaStructureKind.SCALAR)]
    [Description("Operating Cash Flow Coverage")]
    public double? OperatingCashFlowCoverageRatio { get; set; }

    /// <summary>
    /// Deckungsquote für Investitionsausgaben. Beurteilt die Investition in das Anlagevermögen eines Unternehmens durch operativen Cashflow im Vergleich zu capex..
    /// </summary>
    [SchemaField("CapitalExpenditureCoverageRatio", SchemaStructureKind.SCALAR)]
    [Description("Capital Expenditure Coverage Ratio")]
    public double? CapitalExpenditureCoverageRatio { get; set; }

    /// <summary>
    /// Dividendendeckungsgrad. Zeigt an, in welchem Ausmaß aus dem Cashflow generierte Mittel zur Deckung von sowohl Dividendenauszahlungen als auch von Kapitalausgaben verwendet werden können..
    /// </summary>
    [SchemaField("DividendPaidAndCapexCoverageRatio", SchemaStructureKind.SCALAR)]
    [Description("Dividend + Capex Coverage Ratio")]
    public double? DividendPaidAndCapexCoverageRatio { get; set; }

    /// <summary>
    /// Dividendenausschüttungsquote. Der Anteil der Dividenden, den ein Unternehmen am Gewinn auszahlt.
    /// </summary>
    [SchemaField("DividendPayoutRatio", SchemaStructureKind.SCALAR)]
    [Description("Dividend Payout Ratio")]
    public double? DividendPayoutRatio { get; set; }

    /// <summary>
    /// Dividendenrendite. Zeigt die jährliche Dividendenzahlung des Unternehmens als Prozentsatz des Aktienkurses an..
    /// </summary>
    [SchemaField("DividendYield", SchemaStructureKind.SCALAR)]
    [Description("Dividend Yield")]
    public double? DividendYield { get; set; }

    /// <summary>
    /// Dividendenrendite in Prozent. Dieselbe wie die Dividendenrendite, dargestellt als Prozentsatz.
    /// </summary>
    [SchemaField("DividendYieldPercentage", SchemaStructureKind.SCALAR)]
    [Description("Dividend Yield (%)")]
    public double? DividendYieldPercentage { get; set; }

    /// <summary>
    /// Umsatz je Aktie. Teilt den Gesamtumsatz durch die ausstehenden Aktien, um den Durchschnittsertrag pro Aktie zu bestimmen..
    /// </summary>
    [SchemaField("RevenuePerShare", SchemaStructureKind.SCALAR)]
    [Description("Revenue Per Share")]
    public double? RevenuePerShare { get; set; }

    /// <summary>
    /// Nettogewinn je Aktie. Teilt den Nettogewinn durch die ausstehenden Aktien, um den Gewinn pro Aktie zu bestimmen..
    /// </summary>
    [SchemaField("NetIncomePerShare", SchemaStructureKind.SCALAR)]
    [Description("Net Income Per Share")]
    public double? NetIncomePerShare { get; set; }

    /// <summary>
    /// Zinsbehaftete Schulden je Aktie. Teilt die Schulden durch die ausstehenden Aktien, um die zu zahlenden Zinsen zu veranschaulichen, auf einer Aktie-für-Aktie-Basis..
    /// </summary>
    [SchemaField("InterestDebtPerShare", SchemaStructureKind.SCALAR)]
    [Description("Interest-Bearing Debt Per Share")]
    public double? InterestDebtPerShare { get; set; }

    /// <summary>
    /// Bargeld je Aktie. Teilt die Barmittel durch die ausstehenden Aktien, um den Barmittelbestand pro Aktie zu zeigen..
    /// </summary>
    [SchemaField("CashPerShare", SchemaStructureKind.SCALAR)]
    [Description("Cash Per Share")]
    public double? CashPerShare { get; set; }

    /// <summary>
    /// Buchwert je Aktie. Teilt das Eigenkapital durch die ausstehenden Aktien, um den Eigenkapitalwert pro Aktie zu zeigen..
    /// </summary>
    [SchemaField("BookValuePerShare", SchemaStructureKind.SCALAR)]
    [Description("Book Value Per Share")]
    public double? BookValuePerShare { get; set; }

    /// <summary>
    /// Materieller Buchwert je Aktie. Teilt die materiellen Vermögenswerte durch die ausstehenden Aktien, um den Wert des materiellen Vermögens widerzuspiegeln.
    /// </summary>
    [SchemaField("TangibleBookValuePerShare", SchemaStructureKind.SCALAR)]
    [Description("Tangible Book Value Per Share")]
    public double? TangibleBookValuePerShare { get; set; }

    /// <summary>
    /// Eigenkapital je Aktie. Teilt den Nettowert des Vermögens des Unternehmens durch die Anzahl der ausgegebenen Aktien.
    /// </summary>
    [SchemaField("ShareholdersEquityPerShare", SchemaStructureKind.SCALAR)]
    [Description("Shareholders' Equity Per Share")]
    public double? ShareholdersEquityPerShare { get; set; }

    /// <summary>
    /// Operativer Cashflow je Aktie. Teilt den Cashflow aus der operativen Tätigkeit durch die ausstehenden Aktien, um die im Kerngeschäft generierten Barmittel pro Aktie zu zeigen..
    /// </summary>
    [SchemaField("OperatingCashFlowPerShare", SchemaStructureKind.SCALAR)]
    [Description("Operating Cash Flow Per Share")]
    public double? OperatingCashFlowPerShare { get; set; }

    /// <summary>
    /// Capex je Aktie. Teilt die Capex durch die ausstehenden Aktien, um die auf Aktie-für-Aktie-Basis verwendeten Barmittel anzugeben..
    /// </summary>
    [SchemaField("CapexPerShare", SchemaStructureKind.SCALAR)]
    [Description("Capex Per Share")]
    public double? CapexPerShare { get; set; }

    /// <summary>
    /// Frei verfügbarer Cashflow pro Aktie. Teilt den freien Cashflow durch die ausstehenden Aktien, um die auf Aktienbasis generierten Mittel anzugeben..
    /// </summary>
    [SchemaField("FreeCashFlowPerShare", SchemaStructureKind.SCALAR)]
    [Description("Free Cash Flow Per Share")]
    public double? FreeCashFlowPerShare { get; set; }

    /// <summary>
    /// Nettogewinn je EBT. Der Anteil des Gewinns vor Steuern, der nach Steuern als Nettogewinn übrig bleibt..
    /// </summary>
    [SchemaField("NetIncomePerEBT", SchemaStructureKind.SCALAR)]
    [Description("Net Income / EBT")]
    public double? NetIncomePerEBT { get; set; }

    /// <summary>
    /// EBT je EBIT. Vergleicht den Gewinn vor Steuern mit dem Gewinn vor Zinsen und Steuern (EBIT).
    /// </summary>
    [SchemaField("EbtPerEbit", SchemaStructureKind.SCALAR)]
    [Description("EBT / EBIT")]
    public double? EbtPerEbit { get; set; }

    /// <summary>
    /// Kurs-Fairvalue-Verhältnis. Vergleicht den Aktienkurs mit dem von der Marktgemeinschaft als fair angesehenen Kurs.
    /// </summary>
    [SchemaField("PriceToFairValue", SchemaStructureKind.SCALAR)]
    [Description("Price to Fair Value")]
    public double? PriceToFairValue { get; set; }

    /// <summary>
    /// Schulden zu Marktkapitalisierung. Bewertet die von einem Unternehmen genutzten Schulden im Vergleich zu seiner Marktkapitalisierung.
    /// </summary>
    [SchemaField("DebtToMarketCap", SchemaStructureKind.SCALAR)]
    [Description("Debt to Market Cap")]
    public double? DebtToMarketCap { get; set; }

    /// <summary>
    /// Effektiver Steuersatz. Die effektive Steuerrate eines Unternehmens bezeichnet den Anteil der Steuern am Gewinn vor Steuern.
    /// </summary>
    [SchemaField("EffectiveTaxRate", SchemaStructureKind.SCALAR)]
    [Description("Effective Tax Rate")]
    public double? EffectiveTaxRate { get; set; }

    /// <summary>
    /// Unternehmenswertmultiplikator. Verhältnis zwischen dem Gesamtunternehmenswert und EBITDA.
    /// </summary>
    [SchemaField("EnterpriseValueMultiple", SchemaStructureKind.SCALAR)]
    [Description("Enterprise Value Multiple (EV/EBITDA)")]
    public double? EnterpriseValueMultiple { get; set; }


}
