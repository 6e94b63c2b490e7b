/*
 * Holds the one threshold a slope trend line must meet: a minimum absolute correlation coefficient
 * between 0 and 1.
 */
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.Definitions
{
    public class SlopeArgs
    {
        [SchemaField("ABS_CORRELATION_COEFFICIENT", required: true)]
        [Description("Minimum absolute correlation coefficient required for the trend line to be considered significant (0–1)")]
        public double AbsCorrelationCoefficient { get; set; }
    }
}
