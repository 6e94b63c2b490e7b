using System;
using System.ComponentModel;
using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Types.Dtos;
using SELDANOR.WhaleRider.Types.Definitions;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.RunTime;

/// <summary>
/// Sector-wide P/E for an exchange at a point in time. It has no ticker, so it derives from the
/// stream base directly and not from TimeEventBaseDto.
/// </summary>
public class SectorPERatioEventDto : TimeStreamEventBaseDto
{
    /// <summary>
    /// Parameterless constructor for serializers. Exchange keeps its enum default until assigned.
    /// </summary>
    public SectorPERatioEventDto()
    {
    }

    /// <summary>
    /// Only the time goes to the base; Exchange is set here because this type has no ticker base.
    /// </summary>
    public SectorPERatioEventDto(Exchange exchange, DateTime occurAt) : base(occurAt)
    {
        // Assigned after the base constructor has run.
        Exchange = exchange;
    }

    public Exchange Exchange { get; set; }

    /// <summary>
    /// Sector is part of the unique key, so each sector has at most one record per key set.
    /// </summary>
    [UniqueKey(1)]
    [SchemaField("Sector", SchemaStructureKind.SCALAR)]
    [Description("Sector")]
    public Sector Sector { get; set; }

    /// <summary>
    /// PE is the measured value, not a key, so a revised value for the same sector and time
    /// updates that record.
    /// </summary>
    [SchemaField("PE", SchemaStructureKind.SCALAR)]
    [Description("P/E Ratio")]
    public double PE { get; set; }
    
}
