/*
 * Identifies a liquidation request by RequestId on the time-stream base type and declares no
 * constructor of its own.
 */
using MongoDB.Bson.Serialization.Attributes;

using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Types.Dtos;

using Newtonsoft.Json.Linq;
namespace SELDANOR.WhaleRider.Types.RunTime
{
    public class LiquidateRequestEvent : TimeStreamEventBaseDto
    {
        [UniqueKey(1)]
        public string RequestId { get; set; }
    }

}
