/*
 * Pairs an entry and an exit criteria tree under the schema keys ENTER and EXIT, each a
 * CriteriaNode root whose NEXT children nest further nodes.
 */
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.Definitions
{
    [Description("Criteria section")]
    public class CriteriaDefinition
    {
        [SchemaField("ENTER", SchemaStructureKind.MAPPING, true, false, false, 1)]
        [Description("Entry decision tree for opening a new position")]
        public CriteriaNode Enter { get; set; }

        [SchemaField("EXIT", SchemaStructureKind.MAPPING, false, false, false, 2)]
        [Description("Exit decision tree for closing an existing position")]
        public CriteriaNode Exit { get; set; }
    }
}
