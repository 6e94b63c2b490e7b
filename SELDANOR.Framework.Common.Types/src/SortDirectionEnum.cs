/*
 * The direction of a sort: Asc is ascending and Desc is descending.
 */
namespace SELDANOR.Framework.Common.Types;

public enum SortDirectionEnum
{
    Asc,
    Desc
}
