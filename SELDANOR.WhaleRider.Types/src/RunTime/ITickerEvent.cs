/*
 * Extends IEvent with a settable Ticker string, for events tied to a ticker.
 */
using SELDANOR.Framework.Common.Types.Interfaces;

namespace SELDANOR.WhaleRider.Types.RunTime
{
    public interface ITickerEvent : IEvent
    {
        public string Ticker { get; set; }
    }
}
