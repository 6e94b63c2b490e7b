/*
 * Creates the registration yielding a T for a container and a service type name.
 */
using Unity;

namespace SELDANOR.Framework.Service.Interface;

public interface IDependencyRegistrationFactory<T>
{
    IDependencyRegistration<T> Create(IUnityContainer container, string serviceTypeName);
}
