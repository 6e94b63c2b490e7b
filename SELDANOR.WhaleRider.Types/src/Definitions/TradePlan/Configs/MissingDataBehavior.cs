/*
 * Values are pinned to 0, 1 and 2, so IGNORE is the default.
 */
namespace SELDANOR.WhaleRider.Types.Definitions.TradePlan.Configs
{
    public enum MissingDataBehavior
    {
        IGNORE = 0,
        TRUE = 1,
        FALSE = 2
    }
}
