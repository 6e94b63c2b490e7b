/*
 * Names three indicator scopes; CORE, value 0, is the default.
 */
namespace SELDANOR.WhaleRider.Types.Schema
{
    public enum IndicatorScope
    {
        CORE,
        DERIVED,
        POSITION
    }
}
