namespace SELDANOR.Framework.RuleEngine.Interface;

/// <summary>
/// Evaluates a normalized boolean expression over the current validity of named signals.
/// </summary>
public interface IComplianceChecker
{
    bool IsComply(IDictionary<string, bool> signalsValidities, (string Expression, object[] Values) normalizedExpression);
}
