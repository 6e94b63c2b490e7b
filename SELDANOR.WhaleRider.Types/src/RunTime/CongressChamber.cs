/*
 * Names the two chambers of the United States Congress; each pairs an uppercase member with a
 * mixed-case EnumAlias, Senate or House, and a rank.
 */
using System.ComponentModel;
using SELDANOR.Framework.Common.Types;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.RunTime
{
    public enum CongressChamber
    {
        [Description("United States Senate")]
        [EnumAlias("Senate")]
        [FieldPrecedence(1)]
        SENATE,

        [Description("United States House of Representatives")]
        [EnumAlias("House")]
        [FieldPrecedence(2)]
        HOUSE,
    }
}
