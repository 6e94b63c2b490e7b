/*
 * Checks in-memory sorting and paging, and the translation of filters into SQL: Filter trees
 * through GenerateSqlFilter, sorts through GenerateSqlSort, dynamic LINQ text through
 * DynamicExpressionTranslator and expression trees through SqlVisitor, plus truth-table
 * containment between filters.
 */
using System.Globalization;
using System.Linq.Expressions;
using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Types.Dtos;
using SELDANOR.Framework.Common.Utils;

namespace SELDANOR.Framework.Common.Utils.Tests;

public class FilterSqlTests
{
    /// <summary>
    /// One property per type the SQL writer has to format: text, numbers, DateTime, Guid, TimeSpan,
    /// DateTimeOffset and char.
    /// </summary>
    public class Order : OrganizationBaseDto
    {
        public string Ticker { get; set; }
        public string Note { get; set; }
        public int Qty { get; set; }
        public double Price { get; set; }
        public DateTime At { get; set; }
        public Guid Id { get; set; }
        public TimeSpan Span { get; set; }
        public DateTimeOffset Stamp { get; set; }
        public char Grade { get; set; }
    }

    [Fact]
    public void SortsAndPaginatesInMemory()
    {
        Order[] rows = [new() { Ticker = "B", Qty = 1 }, new() { Ticker = "A", Qty = 1 }, new() { Ticker = "C", Qty = 2 }];
        var sorted = rows.Sort(new Sort([new PropertySort("Qty", SortDirectionEnum.Desc), new PropertySort("Ticker", SortDirectionEnum.Asc)]));

        // Qty descending puts C (2) first; A and B tie at 1 and fall back to Ticker ascending.
        Assert.Equal(["C", "A", "B"], sorted.Select(o => o.Ticker));
        // Paginate(1, 1) picks the second sorted row, A.
        Assert.Equal(["A"], sorted.Paginate(new Paginate(1, 1)).Select(o => o.Ticker));
        Assert.Empty(Array.Empty<Order>().Paginate(new Paginate(0, 5)));
        // An empty or missing sort keeps the rows as they are.
        Assert.Equal(rows, rows.Sort(new Sort([])));
        Assert.Equal(rows, rows.Sort(new Sort()));
    }

    [Fact]
    public void FilterAndSortBecomeInvariantSqlWithNullTests()
    {
        var culture = CultureInfo.CurrentCulture;
        // German culture writes 1.5 as 1,5, so the expected 1.5 shows the SQL is written
        // culture-invariant.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var at = new DateTime(2024, 5, 17, 10, 0, 0, DateTimeKind.Utc);
            var filter = Filter.Build<Order>(x => (x.Ticker == "O'Neil" && x.Price > 1.5) || x.Note == null || x.At >= at)
                .Join(new Filter("Qty", new object[] { 1, 2 }))
                .Join(new Filter("Ticker", BooleanOperator.NotEqual, null).Join(new Filter("Note", BooleanOperator.Equal, "Ticker")));
            // Joins nest as AND on the left, the quote in O'Neil is doubled, null becomes IS NULL
            // or IS NOT NULL, and the value Ticker, a property name, is written as a quoted
            // column.
            Assert.Equal("(((((\"Ticker\" = 'O''Neil' AND \"Price\" > 1.5) OR \"Note\" IS NULL) OR \"At\" >= '2024-05-17 10:00:00.000') AND (\"Qty\" = 1 OR \"Qty\" = 2)) AND (\"Ticker\" IS NOT NULL AND \"Note\" = \"Ticker\"))",
                CommonUtils.GenerateSqlFilter(typeof(Order), filter));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        Assert.Equal("\"Qty\" DESC, \"Ticker\" ASC", CommonUtils.GenerateSqlSort(new Sort([new PropertySort("Qty", SortDirectionEnum.Desc), new PropertySort("Ticker", SortDirectionEnum.Asc)])));
        // An empty sort yields empty text.
        Assert.Equal("", CommonUtils.GenerateSqlSort(new Sort()));
    }

    [Fact]
    public void TranslatorGivesPredicateAndQuotedSqlFromOneParse()
    {
        var id = Guid.Parse("3f2504e0-4f89-11d3-9a0c-0305e82c3301");
        var stamp = new DateTimeOffset(2024, 5, 17, 12, 0, 0, TimeSpan.FromHours(2));
        var parsed = DynamicExpressionTranslator.Parse(typeof(Order),
            "Ticker == @0 && Note == null && Id == @1 && Span > @2 && Stamp < @3 && Grade == @4 && Price != 2.5",
            "A", id, TimeSpan.FromMinutes(90), stamp, 'B');
        // Here names are not quoted while Guid, TimeSpan and char values are, and the 12:00 +02:00
        // stamp is written as UTC 10:00.
        Assert.Equal("(((((((Ticker = 'A') AND (Note IS NULL)) AND (Id = '3f2504e0-4f89-11d3-9a0c-0305e82c3301')) AND (Span > '01:30:00'))"
            + " AND (Stamp < '2024-05-17 10:00:00.000')) AND (Grade = 'B')) AND (Price != 2.5))", parsed.SqlClause);
        var order = new Order { Ticker = "A", Id = id, Span = TimeSpan.FromHours(2), Stamp = stamp.AddDays(-1), Grade = 'B', Price = 1 };
        // Span 2 h exceeds 90 min and Stamp is a day earlier, so the predicate holds until Note is
        // set.
        Assert.True(parsed.Predicate(order));
        order.Note = "n";
        Assert.False(parsed.Predicate(order));
    }

    [Fact]
    public void NullOnEitherSideOrInACapturedValueBecomesIsNull()
    {
        string? note = null;
        Expression<Func<Order, bool>> captured = x => x.Note != note;
        // A captured null local and null on the left side both turn into IS tests.
        Assert.Equal("(Note IS NOT NULL)", SqlVisitor.Generate(captured.Body));
        Assert.Equal("(Note IS NULL)", DynamicExpressionTranslator.Parse(typeof(Order), "null == Note").SqlClause);
    }

    [Fact]
    public void JoinedFiltersAreComparedByTruthTables()
    {
        var qty = Filter.Build<Order>(x => x.Qty > 5);
        var both = qty.Join(Filter.Build<Order>(x => x.Ticker == "A"));
        // Joining null returns the same instance; containment means every row matching the
        // argument also matches this filter.
        Assert.Same(qty, qty.Join(null));
        Assert.True(qty.Contains(both));
        Assert.False(both.Contains(qty));

        // Two leaves differing only in operator get their own truth-table columns.
        var either = Filter.Build<Order>(x => x.Qty > 5 || x.Qty < 5);
        Assert.True(either.Contains(qty));
        Assert.False(qty.Contains(either));
    }

    [Fact]
    public void FiltersContainThemselvesAndTheirSubsets()
    {
        var all = Filter.Build<Order>(x => x.Qty > 5 && x.Ticker == "A" && x.Note == "n");
        var any = Filter.Build<Order>(x => x.Qty > 5 || x.Ticker == "A");
        Assert.True(all.Contains(all));
        Assert.True(any.Contains(any));
        // A list of three values contains a list of two of them, but not the reverse.
        Assert.True(new Filter("Ticker", new object[] { "ACME", "BETA", "MSFT" }).Contains(new Filter("Ticker", new object[] { "ACME", "BETA" })));
        Assert.False(new Filter("Ticker", new object[] { "ACME", "BETA" }).Contains(new Filter("Ticker", new object[] { "ACME", "BETA", "MSFT" })));
    }
}
