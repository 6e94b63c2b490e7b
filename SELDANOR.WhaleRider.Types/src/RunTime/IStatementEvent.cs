/*
 * Adds filing and accepted dates, both held as strings, to a ticker event for statement events.
 */
using SELDANOR.Framework.Common.Types.Interfaces;

namespace SELDANOR.WhaleRider.Types.RunTime
{
    public interface IStatementEvent : ITickerEvent, IEvent
    {
        public string FilingDate { get; set; }
        public string AcceptedDate { get; set; }
    }
}
