/*
 * Marks a ticker at a point in time on the time-stream base type and adds no fields beyond Ticker.
 */
using System;

using Newtonsoft.Json.Linq;
using SELDANOR.Framework.Common.Types.Dtos;

using SELDANOR.Framework.Common.Types;



namespace SELDANOR.WhaleRider.Types.RunTime
{

    public class IndexInfoEventDto : TimeStreamEventBaseDto
    {
        public IndexInfoEventDto() : base() { }
        /// <summary>
        /// As in the price event, AcquiredAt takes the current UTC time while OccurAt keeps the
        /// given value.
        /// </summary>
        public IndexInfoEventDto(string ticker, DateTime occurAt)
        {
            Ticker = ticker;
            OccurAt = occurAt;
            AcquiredAt = DateTime.UtcNow;
        }

        [UniqueKey(1)]
        public string Ticker { get; set; }
    }
}
