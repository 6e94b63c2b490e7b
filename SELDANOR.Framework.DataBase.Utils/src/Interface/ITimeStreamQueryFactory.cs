/*
 * Returns the query service for a time-stream store.
 */
namespace SELDANOR.Framework.DataBase.Interface;

public interface ITimeStreamQueryFactory
{
    ITimeStreamQueryBase Get();
}
