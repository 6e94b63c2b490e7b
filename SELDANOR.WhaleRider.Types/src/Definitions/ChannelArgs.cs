/*
 * Selects a channel indicator through two required enum values: which calculation to run and which
 * of its bands to read.
 */
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.Definitions;

public class ChannelArgs
{
    [SchemaField("TYPE", kind: SchemaStructureKind.SCALAR, isRequired: true)]
    [Description("The channel calculation type (e.g. Bollinger Bands, Donchian, STARC)")]
    public Channel Type { get; set; }

    [SchemaField("BAND", kind: SchemaStructureKind.SCALAR, isRequired: true)]
    [Description("Which band of the channel is referenced: Upper, Lower, or Center")]
    public ChannelBand Band { get; set; }
}
