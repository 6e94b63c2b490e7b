/*
 * Checks how Filter trees are built from a lambda, from dynamic LINQ text, from the UniqueKey
 * properties of DTOs and from a list of values, and that Operator survives JSON. Compound nodes
 * keep their children in Fields, while leaves carry Property, Operator and Value.
 */
using Newtonsoft.Json;
using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Types.Dtos;

namespace SELDANOR.Framework.Common.Types.Tests;

public class FilterTests
{
    public class Order : OrganizationBaseDto
    {
        /// <summary>
        /// UniqueKey order 1 then 2 is the order in which the DTO build emits the leaves, Ticker
        /// before Qty.
        /// </summary>
        [UniqueKey(1)] public string Ticker { get; set; }
        [UniqueKey(2)] public int Qty { get; set; }
        public string Note { get; set; }
        public int? Rank { get; set; }
    }

    [Fact]
    public void BuildFromLambdaGivesCompoundNodeWithLeaves()
    {
        // The captured local min lands in the leaf as its value 5, not as a member access.
        int min = 5;
        var filter = Filter.Build<Order>(x => x.Ticker == "AAPL" && x.Qty > min || x.Note != null);

        // && binds tighter than ||, so the root is Or, with the And node as Fields[0] and Note !=
        // null as Fields[1].
        Assert.Equal(BooleanOperator.Or, filter.Operator);
        var and = filter.Fields[0];
        Assert.Equal(BooleanOperator.And, and.Operator);
        Assert.Equal(("Ticker", BooleanOperator.Equal, (object)"AAPL"), (and.Fields[0].Property, and.Fields[0].Operator, and.Fields[0].Value));
        Assert.Equal(("Qty", BooleanOperator.GreaterThan, (object)5), (and.Fields[1].Property, and.Fields[1].Operator, and.Fields[1].Value));
        Assert.Equal(BooleanOperator.NotEqual, filter.Fields[1].Operator);
    }

    [Fact]
    public void BuildFromLambdaReadsAConstantComparedWithANullableProperty()
    {
        // Rank is int?, so the compiler wraps the constant 3 in a conversion; the leaf still holds
        // a plain 3.
        var filter = Filter.Build<Order>(x => x.Rank == 3);
        Assert.Equal(("Rank", BooleanOperator.Equal, (object)3), (filter.Property, filter.Operator, filter.Value));
    }

    [Fact]
    public void BuildFromTextParsesAndRejectsUnknownMembers()
    {
        var filter = Filter.Build(typeof(Order), "Qty >= 3");
        Assert.Equal(("Qty", BooleanOperator.GreaterThanOrEqual, (object)3), (filter.Property, filter.Operator, filter.Value));
        // Empty text gives null rather than an empty filter, and an unknown member throws.
        Assert.Null(Filter.Build(typeof(Order), ""));
        Assert.ThrowsAny<Exception>(() => Filter.Build(typeof(Order), "Missing == 1"));
    }

    [Fact]
    public void BuildFromTextComparesAStringPropertyWithNull()
    {
        var filter = Filter.Build(typeof(Order), "Note == null");
        Assert.Equal(("Note", BooleanOperator.Equal, (object)null), (filter.Property, filter.Operator, filter.Value));
    }

    [Fact]
    public void BuildFromDtosOrsTheUniqueKeysOfEachEntity()
    {
        var filter = Filter.Build(new[] { new Order { Ticker = "A", Qty = 1 }, new Order { Ticker = "B", Qty = 2 } });

        // Each DTO becomes an And node of its key leaves, all under one OR_ELSE; no DTOs at all
        // give null.
        Assert.Equal(BooleanOperator.OR_ELSE, filter.Operator);
        Assert.All(filter.Fields, f => Assert.Equal(BooleanOperator.And, f.Operator));
        Assert.Equal(new[] { "Ticker", "Qty" }, filter.Fields[1].Fields.Select(f => f.Property));
        Assert.Equal(new object[] { "B", 2 }, filter.Fields[1].Fields.Select(f => f.Value));
        Assert.Null(Filter.Build(Array.Empty<Order>()));
    }

    [Fact]
    public void MultiValueFilterOrsEqualities()
    {
        var filter = new Filter("Id", new object[] { 1, 2 });
        Assert.Equal(BooleanOperator.OR_ELSE, filter.Operator);
        Assert.Equal(2, filter.Fields.Length);
        // A single value collapses to one EQUAL leaf, and an empty list throws.
        Assert.Equal(BooleanOperator.EQUAL, new Filter("Id", new object[] { 1 }).Operator);
        Assert.ThrowsAny<Exception>(() => new Filter("Id", Array.Empty<object>()));
    }

    [Fact]
    public void OperatorIsSerializedAsString()
    {
        var json = JsonConvert.SerializeObject(new Filter("Qty", BooleanOperator.LessThan, 3));
        Assert.Contains("\"Operator\":\"LessThan\"", json);
        Assert.Equal(BooleanOperator.LessThan, JsonConvert.DeserializeObject<Filter>(json)!.Operator);
    }
}
