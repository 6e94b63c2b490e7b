/*
 * Holds one exchange's trading calendar: the weekdays it trades and the open and close times of
 * its regular, pre-market and after-hours sessions.
 */
using HotChocolate;
using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Types.Dtos;
using System;

namespace SELDANOR.WhaleRider.Types.Definitions;

public class ExchangeDto : IdentityDto
{
    [UniqueKey] public Exchange Exchange { get; set; }
    public DayOfWeek[] WeekDays { get; set; } = null!;

    /// <summary>
    /// Session times are TimeSpan values with no zone of their own, exposed through HotChocolate's
    /// DotNetTimeSpanType scalar; the zone name is stored separately below.
    /// </summary>
    [GraphQLType<DotNetTimeSpanType>] public TimeSpan ExchangeMarketHoursOpenAt { get; set; }
    [GraphQLType<DotNetTimeSpanType>] public TimeSpan ExchangeMarketHoursCloseAt { get; set; }

    [GraphQLType<DotNetTimeSpanType>] public TimeSpan ExchangePreMarketHoursOpenAt { get; set; }
    [GraphQLType<DotNetTimeSpanType>] public TimeSpan ExchangePreMarketHoursCloseAt { get; set; }

    [GraphQLType<DotNetTimeSpanType>] public TimeSpan ExchangeAfterMarketHoursOpenAt { get; set; }
    [GraphQLType<DotNetTimeSpanType>] public TimeSpan ExchangeAfterMarketHoursCloseAt { get; set; }
    public string ExchangeTimeZoneName { get; set; } = null!;
}
