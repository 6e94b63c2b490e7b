/*
 * Sets how many price buckets a volume profile step divides the price range into.
 */
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.Definitions
{
    public class VolumeProfileArgs
    {
        [SchemaField("BUCKETS", required: true)]
        [Description("Number of price buckets used to build the volume profile")]
        public int Buckets { get; set; }
    }
}
