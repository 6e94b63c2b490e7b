/*
 * Builds the application configuration once, on the first read of Configuration, from an
 * appsettings.json beside the executing assembly, with environment variables overriding it.
 */
using Microsoft.Extensions.Configuration;

namespace SELDANOR.Framework.Service.Utils.Utils
{
    public static class LazyConfig
    {
        private static readonly Lazy<IConfiguration> configuration = new Lazy<IConfiguration>(() =>
        {
            var builder = new ConfigurationBuilder()
                .SetBasePath(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location))
                .AddJsonFile("appsettings.json", optional: false)
                .AddEnvironmentVariables();

            return builder.Build();
        });

        public static IConfiguration Configuration => configuration.Value;
    }
}
