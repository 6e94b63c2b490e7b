/*
 * Holds one Unity container for the process, created with the Diagnostic extension on first
 * access.
 */
using Unity;

namespace SELDANOR.Framework.Service.Utils.Utils
{
    public static class LazyContainer
    {
        private static readonly Lazy<IUnityContainer> container = new Lazy<IUnityContainer>(() => { return new UnityContainer().AddExtension(new Diagnostic()); });

        public static IUnityContainer Container => container.Value;

        private static int _disposed;

        public static void Dispose()
        {
            // Interlocked.Exchange lets only the first Dispose call through. A container that was
            // never created is not created just to be disposed.
            if (Interlocked.Exchange(ref _disposed, 1) == 1)
                return;

            if (container.IsValueCreated)
                container.Value.Dispose();
        }
    }
}
