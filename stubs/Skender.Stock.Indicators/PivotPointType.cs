// Stand-in for the NuGet package Skender.Stock.Indicators (not served by the registry here).
// Holds only what this repository uses: the enum PivotPointType, with the package's own values.
namespace Skender.Stock.Indicators
{
    public enum PivotPointType
    {
        Standard = 0,
        Camarilla = 1,
        Demark = 2,
        Fibonacci = 3,
        Woodie = 4
    }
}
