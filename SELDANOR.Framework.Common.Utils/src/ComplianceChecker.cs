using SELDANOR.Framework.RuleEngine.Interface;

namespace SELDANOR.Framework.Common.Utils;

/// <summary>
/// Evaluates a normalized boolean expression whose variables are the signal names, e.g.
/// "RsiLow && !VolumeSpike", compiled once per expression and signal set by ExpressionUtils.
/// </summary>
public class ComplianceChecker : IComplianceChecker
{
    public bool IsComply(IDictionary<string, bool> signalsValidities, (string Expression, object[] Values) normalizedExpression)
    {
        var compiled = ExpressionUtils.CompileBoolean(normalizedExpression, signalsValidities.Keys.ToHashSet());
        var values = new bool[compiled.IndexMap.Count];
        foreach (var (signal, index) in compiled.IndexMap)
            values[index] = signalsValidities[signal];
        return compiled.Func(values);
    }
}
