namespace SELDANOR.Framework.Service.Interface;

/// <summary>
/// Registers a service's dependencies in its container.
/// </summary>
public interface IDependencyRegistration
{
    void Register();
}

/// <summary>
/// Registers a service's dependencies and returns the object the service runs.
/// </summary>
public interface IDependencyRegistration<T>
{
    T Register();
}
