/*
 * Units of time ordered from shortest to longest, so Minutes is 0 and Years is 5.
 */
namespace SELDANOR.Framework.Common.Types;

public enum TimeResolution
{
    Minutes,
    Hours,
    Days,
    Weeks,
    Months,
    Years
}
