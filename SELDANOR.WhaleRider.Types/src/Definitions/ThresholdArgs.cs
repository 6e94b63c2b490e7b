/*
 * Maps an input to one of three output values by comparing it with REFERENCE. For example,
 * REFERENCE 50 with BELOW -1, EQUAL 0 and ABOVE 1 turns 30 into -1 and 50 into 0.
 */
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.Definitions
{
    public class ThresholdArgs
    {
        [SchemaField("REFERENCE", required: true)]
        [Description("Reference value used to classify the input.")]
        public double Reference { get; set; }

        [SchemaField("BELOW", required: true)]
        [Description("Value returned when the input is below REFERENCE.")]
        public double Below { get; set; }

        [SchemaField("EQUAL", required: true)]
        [Description("Value returned when the input is equal to REFERENCE.")]
        public double Equal { get; set; }

        [SchemaField("ABOVE", required: true)]
        [Description("Value returned when the input is above REFERENCE.")]
        public double Above { get; set; }
    }
}
