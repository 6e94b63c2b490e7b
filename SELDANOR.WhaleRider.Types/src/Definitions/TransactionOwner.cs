/*
 * Classifies who stands behind a transaction: an officer, a director, a beneficial owner, or
 * UNKNOWN when that is not given, ranked 1 to 4.
 */
using System.ComponentModel;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.Definitions
{
    public enum TransactionOwner
    {
        /// <summary>
        /// UNKNOWN holds value 0, so an unset TransactionOwner reads as unknown rather than as a
        /// real role.
        /// </summary>
        [Description("Transaction owner is unknown or not specified")]
        [FieldPrecedence(1)]
        UNKNOWN,

        [Description("Company officer involved in the transaction")]
        [FieldPrecedence(2)]
        OFFICER,

        [Description("Company director involved in the transaction")]
        [FieldPrecedence(3)]
        DIRECTOR,

        [Description("Beneficial owner involved in the transaction (typically large shareholders or insiders)")]
        [FieldPrecedence(4)]
        OWNER
    }
}
