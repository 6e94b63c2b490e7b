/*
 * Pairs a timestamp with a nullable indicator value whose type is resolved at runtime.
 */
using System;

namespace SELDANOR.WhaleRider.Types.Definitions;

public class IndicatorResult
{
    public DateTime OccurAt { get; set; }
    public dynamic? Value { get; set; }
}
