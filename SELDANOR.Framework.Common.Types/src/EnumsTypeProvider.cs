/*
 * Gives dynamic LINQ parsing a set of custom types that LoadEnumTypes builds once in the
 * constructor; GetCustomTypes hands back that same set on every call.
 */
using System.Linq.Dynamic.Core;

namespace SELDANOR.Framework.Common.Types;

public partial class EnumsTypeProvider
{
    private readonly HashSet<Type> _customTypes;

    public EnumsTypeProvider(ParsingConfig config) : base(config)
    {
        _customTypes = LoadEnumTypes();
    }

    public override HashSet<Type> GetCustomTypes()
    {
        return _customTypes;
    }
}
