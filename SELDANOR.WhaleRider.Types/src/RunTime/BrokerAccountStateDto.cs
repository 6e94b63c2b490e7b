using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Types.Dtos;
using System.Runtime.Serialization;

namespace SELDANOR.WhaleRider.Types.RunTime
{
    /// <summary>
    /// Plain settable snapshot. Nothing here keeps the aggregate fields consistent with one
    /// another, so whoever fills it must supply consistent values.
    /// </summary>
    [DataContract, OpenApiSummary(Description = "Snapshot of account-level broker state (NAV decomposition, BP, margins, fees)")]
    public class BrokerAccountStateDto : OrganizationBaseDto
    {
        /// <summary>
        /// The account identifier is the unique key for this snapshot.
        /// </summary>
        [UniqueKey(int.MaxValue), DataMember]
        public string AccountId { get; set; }

        /// <summary>
        /// Cash balance (negative for debit balance / borrowing)
        /// </summary>
        [DataMember]
        public double Cash { get; set; }
        
        /// <summary>
        /// Long market value
        /// </summary>
        [DataMember]
        public double LongMarketValue { get; set; }

        /// <summary>
        /// Short market value
        /// </summary>
        [DataMember]
        public double ShortMarketValue { get; set; }

        /// <summary>
        /// Sum of long + short market values
        /// </summary>
        [DataMember]
        public double PositionsValue { get; set; }

        /// <summary>
        /// Cash + long market value + short value
        /// </summary>
        [DataMember]
        public double Equity { get; set; }

        /// <summary>
        /// Buying power — base quote we research against
        /// </summary>
        [DataMember]
        public double BuyingPower { get; set; }

        /// <summary>
        /// Regt initial margin requirement
        /// </summary>
        [DataMember]
        public double InitialMargin { get; set; }

        /// <summary>
        /// Reg-T maintenance margin requirement
        /// </summary>
        [DataMember]
        public double MaintenanceMargin { get; set; }

        /// <summary>
        /// Cumulative fees (commission + borrow + financing)
        /// </summary>
        [DataMember]
        public double AccruedFees { get; set; }

        /// <summary>
        /// Last time financing interest accruals were computed
        /// </summary>
        [DataMember]
        public DateTime? FinancingAccruedThrough { get; set; }
    }
}
