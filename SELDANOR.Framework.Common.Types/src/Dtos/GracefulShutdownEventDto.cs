namespace SELDANOR.Framework.Common.Types.Dtos;

/// <summary>
/// Pushed through the consumer when a listener stops.
/// </summary>
public class GracefulShutdownEventDto
{
    public string _Id { get; set; }
    public DateTime OccurAt { get; set; }
}
