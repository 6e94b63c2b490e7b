/*
 * Covers the general helpers of SELDANOR.Framework.Common.Utils: compiled expressions over named
 * variables, DateTime reduction to slots and ISO weeks, configuration reads, enum flags, deep
 * copy, order checks, inner-exception search, async batching and embedded-resource extraction.
 * Orders reuse the DTO of FilterSqlTests.
 */
using System.Reflection;
using Microsoft.Extensions.Configuration;
using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Utils;

namespace SELDANOR.Framework.Common.Utils.Tests;

public class CommonUtilsTests
{
    [Flags]
    public enum Access { None = 0, Read = 1, Write = 2, All = 3 }

    public class Basket
    {
        public string Name { get; set; }
        public List<FilterSqlTests.Order> Orders { get; set; }
    }

    [Fact]
    public void ExpressionsWithVariablesCompileAndEvaluate()
    {
        // Names map to indexes a 0 and b 1, so Func([1, 3]) gives 3 * 2 + 1 = 7; the same names in
        // another order return the cached instance.
        var numeric = ExpressionUtils.CompileNumeric(("b * 2 + a", []), ["b", "a"]);
        Assert.Equal(new Dictionary<string, int> { ["a"] = 0, ["b"] = 1 }, numeric.IndexMap);
        Assert.Equal(7, numeric.Func([1, 3]));
        Assert.Same(numeric, ExpressionUtils.CompileNumeric(("b * 2 + a", []), ["a", "b"]));
        // The longer name is rewritten first, so "ab" is not read as "a" followed by "b".
        Assert.True(ExpressionUtils.CompileNumericBoolean(("ab > a", []), ["a", "ab"]).Func([1, 2]));
        Assert.True(ExpressionUtils.CompileBoolean(("x && !y", []), ["x", "y"]).Func([true, false]));

        var order = new FilterSqlTests.Order { Qty = 3 };
        // Calculate binds @0 to 2, so Qty 3 gives 6; empty text gives true, and an unknown member
        // fails with the object's JSON in the message.
        Assert.Equal(6, order.Calculate(("Qty * @0", [2])));
        Assert.Equal(true, order.Calculate(("", [])));
        Assert.Contains("\"Qty\":3", Assert.ThrowsAny<Exception>(() => order.Calculate(("Missing + 1", []))).Message);
    }

    [Fact]
    public void CalculateUsesTheArgsOfEachCall()
    {
        var order = new FilterSqlTests.Order { Qty = 20 };
        // Same text with new args: 20 > 15 is true and 20 > 25 false, so the first call's args are
        // not kept.
        Assert.Equal(true, order.Calculate(("Qty > @0", [15])));
        Assert.Equal(false, order.Calculate(("Qty > @0", [25])));
    }

    [Fact]
    public void WeeksAreGroupedFromIsoWeekOne()
    {
        DateTime[] dates = [new(2024, 5, 8), new(2024, 5, 17), new(2024, 5, 22), new(2024, 5, 29)];
        // May 8 and 17 fall in ISO weeks 19 and 20, paired from week 1 into a slot starting Monday
        // 6 May; May 22 and 29 fall in weeks 21 and 22, starting 20 May.
        Assert.Equal([new(2024, 5, 6), new(2024, 5, 6), new(2024, 5, 20), new(2024, 5, 20)],
            dates.Select(d => d.ReduceByTimeResolution(TimeResolution.Weeks, 2)));
    }

    [Fact]
    public void DatesReduceToTheStartOfTheirUnit()
    {
        var d = new DateTime(2024, 5, 17, 10, 47, 30, 250);
        // Slots count from the parent unit: 10:45 for 15 minutes, 10:00 for even hours, the 16th
        // for 5-day slots from the 1st, April for quarters and 2020 for 5 years.
        Assert.Equal(new DateTime(2024, 5, 17, 10, 45, 0), d.ReduceByTimeResolution(TimeResolution.Minutes, 15));
        Assert.Equal(new DateTime(2024, 5, 17, 10, 0, 0), d.ReduceByTimeResolution(TimeResolution.Hours, 2));
        Assert.Equal(new DateTime(2024, 5, 16), d.ReduceByTimeResolution(TimeResolution.Days, 5));
        Assert.Equal(new DateTime(2024, 3, 1), new DateTime(2024, 3, 4).ReduceByTimeResolution(TimeResolution.Days, 5));
        Assert.Equal(new DateTime(2024, 5, 13), d.ReduceByTimeResolution(TimeResolution.Weeks));
        Assert.Equal(new DateTime(2024, 5, 1), d.ReduceByTimeResolution(TimeResolution.Months));
        Assert.Equal(new DateTime(2024, 4, 1), d.ReduceByTimeResolution(TimeResolution.Months, 3));
        Assert.Equal(new DateTime(2024, 1, 1), d.ReduceByTimeResolution(TimeResolution.Years));
        Assert.Equal(new DateTime(2020, 1, 1), d.ReduceByTimeResolution(TimeResolution.Years, 5));

        Assert.Equal(2, new DateTime(2024, 1, 10).GetWeekOfYear());
        // Weeks start on Monday, even across a year end: Friday 1 Jan 2021 belongs to the week of
        // 28 Dec 2020.
        Assert.Equal(new DateTime(2024, 1, 8), new DateTime(2024, 1, 14).FirstDayOfDateWeek());
        Assert.Equal(new DateTime(2020, 12, 28), new DateTime(2021, 1, 1).FirstDayOfDateWeek());
        Assert.Equal(new DateTime(2024, 12, 30), new DateTime(2024, 12, 31).FirstDayOfDateWeek());
    }

    [Fact]
    public async Task HelpersReadConfigFlagsCopiesOrderExceptionsAndBatches()
    {
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["Port"] = "8080" }).Build();
        // A missing key takes the default text, or null when allowed, and otherwise throws;
        // allowing null for int throws even though Port is set.
        Assert.Equal(8080, config.GetValueEx<int>("Port"));
        Assert.Equal(30, config.GetValueEx<int>("Missing", "30"));
        Assert.Null(config.GetValueEx<string>("Missing", isAllowNull: true));
        Assert.Throws<Exception>(() => config.GetValueEx<int>("Missing"));
        Assert.Throws<Exception>(() => config.GetValueEx<int>("Port", isAllowNull: true));

        Assert.Equal([Access.Read, Access.Write], (Access.Read | Access.Write).GetFlags(true));
        Assert.Equal([Access.None, Access.Read], Access.Read.GetFlags(false));
        Assert.Equal([Access.Read, Access.Write], CommonUtils.GetFlags<Access>(true));

        var basket = new Basket { Name = "b", Orders = [new() { Ticker = "A" }] };
        // The copy is deep: renaming the copied order leaves the original's Ticker at A.
        var copy = basket.Clone();
        copy.Orders[0].Ticker = "Z";
        Assert.Equal(("b", "A"), (copy.Name, basket.Orders[0].Ticker));

        // The first argument picks ascending order and the second strictness, so the repeated 2
        // fails only the strict check.
        Assert.True(new[] { 1, 2, 2 }.IsOrdered(true, false));
        Assert.False(new[] { 1, 2, 2 }.IsOrdered(true, true));
        Assert.True(new[] { 3, 2 }.IsOrdered(false, true));

        var ex = new Exception("a", new InvalidOperationException("b", new TimeoutException("c")));
        Assert.True(ex.HasExceptionOfType<TimeoutException>());
        // The search walks InnerException two levels down; the predicate rejects the only
        // InvalidOperationException.
        Assert.False(ex.HasExceptionOfType<InvalidOperationException>(e => e.Message == "x"));

        var batches = new List<List<int>>();
        await foreach (var batch in AsyncEnumerable.Range(1, 5).BatchAsync(2))
            batches.Add(batch);
        Assert.Equal([[1, 2], [3, 4], [5]], batches);
        Assert.Equal([1, 2], AsyncEnumerable.Range(1, 2).Materialize());
        Assert.Empty(((IAsyncEnumerable<int>?)null).Materialize());
    }

    [Fact]
    public void EmbeddedResourcesAreExtractedFromTheEntryAssemblyEachToItsOwnFile()
    {
        // Under dotnet test the entry assembly is the test host, so this assembly stands in for the program.
        var entry = Assembly.GetEntryAssembly();
        Assembly.SetEntryAssembly(typeof(CommonUtilsTests).Assembly);
        try
        {
            var path = EmbeddedResourceUtils.GetOrExtractEmbeddedResourceFile("SELDANOR.Framework.Common.Utils.Tests.TestData.query.sql");
            // Each resource lands in the temp folder's whalerider directory under its full
            // manifest name, so the two query.sql files do not collide.
            Assert.Equal(Path.Combine(Path.GetTempPath(), "whalerider", "SELDANOR.Framework.Common.Utils.Tests.TestData.query.sql"), path);
            var other = EmbeddedResourceUtils.GetOrExtractEmbeddedResourceFile("SELDANOR.Framework.Common.Utils.Tests.TestData.Migrations.query.sql");
            Assert.Equal(("SELECT 1;\n", "SELECT 2;\n"), (File.ReadAllText(path), File.ReadAllText(other)));
        }
        finally
        {
            Assembly.SetEntryAssembly(entry);
        }
        Assert.Contains("Embedded resource not found", Assert.ThrowsAny<Exception>(() => EmbeddedResourceUtils.GetOrExtractEmbeddedResourceFile("No.Such.txt")).Message);
    }
}
