/*
 * Maps each DocumentKind value to a schema key string spelled the same as the member name, and
 * throws ArgumentOutOfRangeException for any value that has no case.
 */
using System;
using SELDANOR.WhaleRider.Contracts;

namespace SELDANOR.WhaleRider.Lang.Core
{
    public static class DocumentKindExtensions
    {
        public static string ToSchemaKey(this DocumentKind kind)
        {
            // Values outside the listed members, such as an integer cast to DocumentKind, reach
            // the default arm and throw.
            return kind switch
            {
                DocumentKind.TRADE_PLAN => "TRADE_PLAN",
                DocumentKind.STRATEGY => "STRATEGY",
                DocumentKind.SIMULATION => "SIMULATION",
                DocumentKind.RISK_POLICY => "RISK_POLICY",
                DocumentKind.BROKER_EXECUTION => "BROKER_EXECUTION",
                _ => throw new ArgumentOutOfRangeException(nameof(kind))
            };
        }
    }
}
