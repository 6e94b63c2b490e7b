/*
 * Carries a workbook's content stream, file name and content type, each required at construction.
 */
namespace SELDANOR.WhaleRider.Types.RunTime.Performance;

public sealed class WorkbookDto
{
    public required Stream Content { get; init; }
    public required string FileName { get; init; }
    public required string ContentType { get; init; }
}
