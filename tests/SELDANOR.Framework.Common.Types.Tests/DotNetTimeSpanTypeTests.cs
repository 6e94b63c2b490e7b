/*
 * Runs the DotNetTimeSpanType scalar through a HotChocolate schema whose one field doubles a
 * TimeSpan, checking ISO 8601 and .NET constant-format input, constant-format output and an error
 * for unreadable text.
 */
using HotChocolate;
using HotChocolate.Execution;
using Microsoft.Extensions.DependencyInjection;
using SELDANOR.Framework.Common.Types;

namespace SELDANOR.Framework.Common.Types.Tests;

public class DotNetTimeSpanTypeTests
{
    public class Query
    {
        [GraphQLType<DotNetTimeSpanType>]
        public TimeSpan Double([GraphQLType<DotNetTimeSpanType>] TimeSpan span) => span * 2;
    }

    private static async Task<string> RunAsync(string query)
    {
        var executor = await new ServiceCollection()
            .AddGraphQL().AddQueryType<Query>().AddType<DotNetTimeSpanType>()
            .BuildRequestExecutorAsync();
        return (await executor.ExecuteAsync(query)).ToJson();
    }

    [Fact]
    public async Task ReadsIsoAndDotNetTextAndWritesConstantFormat()
    {
        Assert.Contains("\"double\": \"03:00:00\"", await RunAsync("{ double(span: \"PT1H30M\") }"));
        // One day 2:03 doubled is two days 4:06, written as "2.04:06:00".
        Assert.Contains("\"double\": \"2.04:06:00\"", await RunAsync("{ double(span: \"1.02:03:00\") }"));
        Assert.Contains("errors", await RunAsync("{ double(span: \"soon\") }"));
    }
}
