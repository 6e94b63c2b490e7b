/*
 * A plain pair of DateTime values marking lower and upper time bounds.
 */
namespace SELDANOR.Framework.Common.Types;

public class TimeMinMax
{
    public DateTime Min { get; set; }
    public DateTime Max { get; set; }
}
