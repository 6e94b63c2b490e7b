using Microsoft.Extensions.Configuration;
using SELDANOR.Framework.Service.Utils.DI;
using SELDANOR.Framework.Service.Utils.Utils;

namespace SELDANOR.WhaleRider.Lang.Lsp;

/// <summary>
/// Starts the WhaleRider language server with the settings of appsettings.json beside the program
/// (environment variables override them, e.g. Lsp__Transport=websocket); it returns when the
/// listener ends: after the client's shutdown and exit on stdio, or on SIGTERM/SIGINT.
/// </summary>
public static class Program
{
    public static async Task Main(string[] args)
    {
        var configuration = LazyConfig.Configuration;
        var container = LazyContainer.Container;
        var logger = container.GetLogger(configuration.GetValue<int>("Logger:BatchSize"),
                                         configuration.GetValue<int>("Logger:LeadTimeMilisecs"),
                                         configuration["Logger:ConfigFile"],
                                         configuration.GetValue<int>("Logger:RatePerSecondLimit"));

        await new LspListenerService(container, configuration, logger, configuration["Lsp:Transport"], args).StartAsync();
    }
}
