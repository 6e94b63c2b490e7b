/*
 * Builds configuration once, on first access, from an appsettings.json embedded as a resource in
 * the entry assembly, with environment variables overriding it.
 */
using Microsoft.Extensions.Configuration;
using System.Reflection;

namespace SELDANOR.Framework.Service.Utils.Utils
{
    public static class LazyEmbeddedConfig
    {
        private static readonly Lazy<IConfiguration> configuration = new Lazy<IConfiguration>(() =>
        {
            var assembly = Assembly.GetEntryAssembly();

            // If your config is in root namespace + folder, format looks like "YourExternalAssemblyName.appsettings.json"
            var resourceName = assembly.GetManifestResourceNames()
                .FirstOrDefault(x => x.EndsWith($"appsettings.json"));

            if (resourceName == null)
                throw new InvalidOperationException("Embedded resource 'appsettings.json' not found.");

            // The stream is disposed when the factory returns; Build reads it in full before that
            // happens.
            using var stream = assembly.GetManifestResourceStream(resourceName)
                ?? throw new InvalidOperationException("Failed to load embedded 'appsettings.json' stream.");

            return new ConfigurationBuilder()
                .AddJsonStream(stream)
                .AddEnvironmentVariables()
                .Build();
        });

        public static IConfiguration Configuration => configuration.Value;
    }
}
