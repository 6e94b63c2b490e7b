using System.Runtime.Serialization;

namespace SELDANOR.Framework.Common.Types.Dtos;

/// <summary>
/// Base of time-stream events: when the event occurred (part of the unique key) and when it was acquired.
/// </summary>
public abstract class TimeStreamEventBaseDto : IdentityDto
{
    public TimeStreamEventBaseDto()
    { }

    public TimeStreamEventBaseDto(DateTime occurAt)
    {
        OccurAt = occurAt;
        AcquiredAt = DateTime.UtcNow;
    }

    [UniqueKey, DataMember(Order = 1)]
    public DateTime OccurAt { get; set; }

    [DataMember(Order = 2)]
    public DateTime AcquiredAt { get; set; }
}
