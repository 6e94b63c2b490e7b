namespace SELDANOR.Framework.Messaging.Interface;

/// <summary>
/// Fetches data of type TRes for business logic.
/// </summary>
public interface IDataFetcher<TRes> where TRes : class
{
}
