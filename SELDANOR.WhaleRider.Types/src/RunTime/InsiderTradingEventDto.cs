/*
 * Records one insider transaction for a ticker on TimeEventBaseDto: who reported it, its side and
 * type, its size and price, and the holdings left afterwards.
 */
using System;
using System.ComponentModel;

using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization.Conventions;
using MongoDB.Bson.Serialization.Options;
using Newtonsoft.Json;


using SELDANOR.Framework.Common.Types;

using SELDANOR.WhaleRider.Types.Definitions;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.RunTime
{
    public class InsiderTradingEventDto : TimeEventBaseDto
    {
        public InsiderTradingEventDto() : base() { }
        public InsiderTradingEventDto(Exchange exchange, string ticker, DateTime occurAt) : base(exchange, ticker, occurAt) { }

        /// <summary>
        /// ReportingName, Side and TransactionType carry UniqueKey without an order argument,
        /// unlike the numbered UniqueKey(1) used on the other event types.
        /// </summary>
        [UniqueKey]
        public string ReportingName { get; set; }

        [UniqueKey]
        [SchemaField("Side")]
        [Description("Transaction Side")]
        public TransactionSide Side { get; set; }


        [UniqueKey]
        [SchemaField("TransactionType")]
        [Description("Transaction Type")]
        public TransactionType TransactionType { get; set; }

        /// <summary>
        /// TransactionDate and FillingDate are non-nullable DateTime with no SchemaField, so an
        /// unset date reads as DateTime.MinValue.
        /// </summary>
        public DateTime TransactionDate { get; set; }

        [SchemaField("SecuritiesTransacted")]
        [Description("Securities Transacted")]
        public long SecuritiesTransacted { get; set; }

        /// <summary>
        /// The schema name here is TransactionOwner, not the property name OwnerType, and
        /// TypeOfOwner below is a separate free-text string.
        /// </summary>
        [SchemaField("TransactionOwner")]
        [Description("Ownere Type")]
        public TransactionOwner OwnerType { get; set; }

        public DateTime FillingDate { get; set; }

        public string TypeOfOwner { get; set; }

        [SchemaField("Price")]
        [Description("Price")]
        public double Price { get; set; }


        [SchemaField("SecuritiesOwned")]
        [Description("Securities Owned After Transaction")]
        public long SecuritiesOwned { get; set; }

    }


}
