/*
 * Lazily builds one Dynamic LINQ ParsingConfig with an EnumsTypeProvider as its custom type
 * provider, then returns that same instance on each call.
 */
using System.Linq.Dynamic.Core;
using System.Linq.Dynamic.Core.CustomTypeProviders;

namespace SELDANOR.Framework.Common.Types;

public static class ExpressionConfig
{
    private static readonly object _lock = new object();
    private static ParsingConfig? _global;

    public static ParsingConfig GetConfig()
    {
        if (_global != null)
        {
            return _global;
        }

        // The repeated check under the lock stops a thread that waited here from building a second
        // config.
        lock (_lock)
        {
            if (_global != null)
            {
                return _global;
            }

            var parsingConfig = new ParsingConfig();
            parsingConfig.CustomTypeProvider = new EnumsTypeProvider(parsingConfig);
            _global = parsingConfig;

            return _global;
        }
    }
}
