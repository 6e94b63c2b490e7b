/*
 * Describes a workbook download in which the file name and content type must be set at
 * construction, while the URL may be null.
 */
namespace SELDANOR.WhaleRider.Contracts.Runtime.Execution;

public class GetSimulationRunWorkbookResponse
{
    public string? DownloadUrl { get; set; }

    public required string FileName { get; init; }

    public required string ContentType { get; init; }
}
