using SELDANOR.Framework.Common.Types.Interfaces;

namespace SELDANOR.Framework.DataBase.Interface;

/// <summary>
/// Hands out one repository per stored type.
/// </summary>
public interface IRepositoryFactory
{
    IRepository<T> Get<T>() where T : IDto, new();
}
