/*
 * Classifies a transaction as an acquisition or a disposition, with UNKNOWN, value 0, as the
 * default, ranked 1 to 3.
 */
using System.ComponentModel;
using SELDANOR.WhaleRider.Types.Schema;
using SELDANOR.Framework.Common.Types;

namespace SELDANOR.WhaleRider.Types.Definitions
{
    public enum TransactionSide
    {
        [Description("Transaction side is unknown or not specified")]
        [FieldPrecedence(1)]
        UNKNOWN,

        /// <summary>
        /// The EnumAlias strings are the one-letter codes A and D, attached only to the two known
        /// sides; UNKNOWN has no alias.
        /// </summary>
        [EnumAlias("A")]
        [Description("Represents an acquisition (buying or increasing ownership)")]
        [FieldPrecedence(2)]
        ACQUISITION,

        [EnumAlias("D")]
        [Description("Represents a disposition (selling or decreasing ownership)")]
        [FieldPrecedence(3)]
        DISPOSITION
    }
}
