/*
 * Carries one open, low, high and close price sample for a ticker on the time-stream base type,
 * with Ticker as its only declared unique key.
 */
using System;
using System.ComponentModel;
using System.Numerics;
using System.Text.Json.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization;


using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Types.Dtos;

using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.RunTime
{
    public class IndexEventDto : TimeStreamEventBaseDto
    {
        public IndexEventDto() : base() { }
        /// <summary>
        /// Sets the given ticker and occurrence time and stamps AcquiredAt with the current UTC
        /// clock, so AcquiredAt records when the object was created, not when the sample occurred.
        /// </summary>
        public IndexEventDto(string ticker, DateTime occurAt)
        {
            Ticker = ticker;
            OccurAt = occurAt;
            AcquiredAt = DateTime.UtcNow;
        }


        [UniqueKey(1)]
        [SchemaField("Ticker")]
        public string Ticker { get; set; }

        /// <summary>
        /// Prices are non-nullable doubles, so an unset price reads as 0.0.
        /// </summary>
        [SchemaField("Open")]
        [Description("Open")]
        public double Open { get; set; }

        [SchemaField("Low")]
        [Description("Low")]
        public double Low { get; set; }

        [SchemaField("High")]
        [Description("High")]
        public double High { get; set; }

        [SchemaField("Close")]
        [Description("Close")]
        public double Close { get; set; }
    }
}
