/*
 * Classifies transactions by kind, from awards and conversions to purchases, sales and transfers
 * by gift, will or trust. Every member but UNKNOWN carries an EnumAlias that joins a single
 * uppercase letter to a short name with a dash, next to a Description and a FieldPrecedence rank.
 * Ranks run 1 to 19 in declaration order, each one above the member's underlying value, so AWARD
 * is value 1 and rank 2.
 */
using System.ComponentModel;
using SELDANOR.WhaleRider.Types.Schema;
using SELDANOR.Framework.Common.Types;

namespace SELDANOR.WhaleRider.Types.Definitions
{
    public enum TransactionType
    {
        /// <summary>
        /// UNKNOWN, value 0, is the default and the only member with no EnumAlias, so it has no
        /// letter code of its own.
        /// </summary>
        [Description("Transaction type is unknown or not specified")]
        [FieldPrecedence(1)]
        UNKNOWN,

        /// <summary>
        /// The alias letters are not consecutive, skipping B, K, N, Q, R, T, V and Y, so
        /// declaration order, not the letter, sets each member's underlying value.
        /// </summary>
        [EnumAlias("A-Award")]
        [Description("Award of securities or options")]
        [FieldPrecedence(2)]
        AWARD,

        [EnumAlias("C-Conversion")]
        [Description("Conversion of one security type into another")]
        [FieldPrecedence(3)]
        CONVERSION,

        [EnumAlias("D-Return")]
        [Description("Return of shares or securities")]
        [FieldPrecedence(4)]
        RETURN,

        [EnumAlias("E-ExpireShort")]
        [Description("Expiration of a short position or short-dated security")]
        [FieldPrecedence(5)]
        EXPIRE_SHORT,

        [EnumAlias("F-InKind")]
        [Description("In-kind transfer (non-cash transaction)")]
        [FieldPrecedence(6)]
        IN_KIND,

        [EnumAlias("G-Gift")]
        [Description("Transfer as a gift")]
        [FieldPrecedence(7)]
        GIFT,

        [EnumAlias("H-ExpireLong")]
        [Description("Expiration of a long-dated security")]
        [FieldPrecedence(8)]
        EXPIRE_LONG,

        [EnumAlias("I-Discretionary")]
        [Description("Discretionary transaction executed by a third party")]
        [FieldPrecedence(9)]
        DISCRETIONARY,

        [EnumAlias("J-Other")]
        [Description("Other type of transaction not classified elsewhere")]
        [FieldPrecedence(10)]
        OTHER,

        [EnumAlias("L-Small")]
        [Description("Small transaction")]
        [FieldPrecedence(11)]
        SMALL,

        [EnumAlias("M-Exempt")]
        [Description("Exempt transaction")]
        [FieldPrecedence(12)]
        EXEMPT,

        [EnumAlias("O-OutOfTheMoney")]
        [Description("Option expired or exercised out of the money")]
        [FieldPrecedence(13)]
        OUT_OF_THE_MONEY,

        [EnumAlias("P-Purchase")]
        [Description("Purchase of securities")]
        [FieldPrecedence(14)]
        PURCHASE,

        [EnumAlias("S-Sale")]
        [Description("Sale of securities")]
        [FieldPrecedence(15)]
        SALE,

        [EnumAlias("U-Tender")]
        [Description("Tender offer related transaction")]
        [FieldPrecedence(16)]
        TENDER,

        [EnumAlias("W-Will")]
        [Description("Transfer through a will or inheritance")]
        [FieldPrecedence(17)]
        WILL,

        [EnumAlias("X-InTheMoney")]
        [Description("Option expired or exercised in the money")]
        [FieldPrecedence(18)]
        IN_THE_MONEY,

        /// <summary>
        /// TRUST is last with value 18 and rank 19; inserting a member anywhere above shifts the
        /// underlying value of every member below it.
        /// </summary>
        [EnumAlias("Z-Trust")]
        [Description("Transaction involving a trust")]
        [FieldPrecedence(19)]
        TRUST
    }
}
