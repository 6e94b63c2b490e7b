/*
 * Holds a ticker's market capitalisation at one moment on TimeEventBaseDto.
 */
using System;
using System.ComponentModel;

using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization.Conventions;


using SELDANOR.Framework.Common.Types;

using SELDANOR.WhaleRider.Types.Definitions;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.RunTime
{
    public class MarketCapEventDto : TimeEventBaseDto
    {
        public MarketCapEventDto() : base() { }
        /// <summary>
        /// Unlike the other TimeEventBaseDto subclasses here, this constructor assigns Exchange,
        /// Ticker and OccurAt itself after the implicit parameterless base constructor, then stamps
        /// AcquiredAt with the current UTC time.
        /// </summary>
        public MarketCapEventDto(Exchange exchange, string ticker, DateTime occurAt)
        {
            Exchange = exchange;
            Ticker = ticker;
            OccurAt = occurAt;
            AcquiredAt = DateTime.UtcNow;
        }

        /// <summary>
        /// MarketCap is a non-nullable long, so an unset value reads as 0.
        /// </summary>
        [SchemaField("MarketCap")]
        [Description("Market cap")]
        public long MarketCap { get; set; }
    }


}
