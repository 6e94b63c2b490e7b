using Microsoft.Extensions.DependencyInjection;

namespace SELDANOR.Framework.Service.Interface;

/// <summary>
/// Adds authentication to a web service's services.
/// </summary>
public interface IAuthBuilder
{
    void Build(IServiceCollection services);
}
