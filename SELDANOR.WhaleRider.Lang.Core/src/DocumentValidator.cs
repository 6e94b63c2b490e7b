/*
 * Runs ordered validation passes over a schema binding tree and collects the diagnostics the rules
 * return. Validate walks the configured pass order and keeps only the passes whose flag is set in
 * the requested passes and that have rules. It hands each such pass to ValidateRecursive, which
 * applies every rule of the pass to a node before descending depth-first into its children. The
 * first ERROR diagnostic stops the tree walk and every later pass, while diagnostics of other
 * severities are collected and the walk goes on.
 */
using SELDANOR.Framework.Common.Types.Interfaces;

namespace SELDANOR.WhaleRider.Lang.Core;

public sealed class DocumentValidator : IDocumentValidator
{
    private readonly IRSLogger _logger;
    private readonly IReadOnlyList<IValidationRule> _rules;
    /// <summary>
    /// Sets the order in which passes run; a flag that is requested but absent from this array
    /// never runs.
    /// </summary>
    private readonly ValidationPass[] _passOrder;

    public DocumentValidator(IRSLogger logger,
        IEnumerable<IValidationRule> rules, ValidationPass[] passOrder)
    {
        _logger = logger;
        _rules = rules.ToList();
        _passOrder = passOrder;
    }

    public ValidationResult Validate(
        SchemaBindingContext bindingContext,
        ValidationPass passes)
    {
        // A null context or a missing root yields a result with an empty diagnostics list.
        if (bindingContext?.Root is null)
            return new ValidationResult();

        _logger.Log(
            RSLogLevel.TRACE,
            $"DocumentValidator START | Passes={passes}"
        );

        var diagnostics = new List<ValidationDiagnostic>();

        foreach (var pass in _passOrder)
        {
            if (!passes.HasFlag(pass))
                continue;

            _logger.Log(RSLogLevel.TRACE, $"Starting validation pass {pass}");

            // Each pass starts with a fresh halt flag, and a rule belongs to the pass only when
            // its Pass equals this single flag exactly.
            var passRules = _rules
                .Where(r => r.Pass == pass)
                .ToArray();

            if (passRules.Length == 0)
                continue;

            bool hasError = false;
            ValidateRecursive(bindingContext.Root, bindingContext.Root,
                passRules, diagnostics, ref hasError);

            if (hasError)
            {
                _logger.Log(RSLogLevel.TRACE, $"Validation halted after pass {pass}");
                break; // <<< STOP EXECUTION IMMEDIATELY
            }
        }

        var hasErrors = diagnostics.Any(d => d.Severity == ValidationSeverity.ERROR);

        _logger.Log(
            RSLogLevel.TRACE,
            $"DocumentValidator END | " +
            $"Diagnostics={diagnostics.Count} | " +
            $"HasErrors={hasErrors}"
        );

        return new ValidationResult
        {
            Diagnostics = diagnostics
        };
    }

    private void ValidateRecursive(
        SchemaBinding currentBinding,
        SchemaBinding documentBinding,
        IReadOnlyList<IValidationRule> rules,
        List<ValidationDiagnostic> diagnostics,
        ref bool hasError)
    {
        // The root binding is passed unchanged at every depth as the document argument of each
        // rule, and a set flag stops the walk before any further rule runs.
        if (documentBinding is null || currentBinding is null || hasError)
            return;

        foreach (var rule in rules)
        {
            var diagnostic = rule.Validate(currentBinding, documentBinding);
            if (diagnostic is not null)
            {
                diagnostics.Add(diagnostic);
                if (diagnostic.Severity == ValidationSeverity.ERROR)
                {
                    hasError = true;
                    _logger.Log(
                        RSLogLevel.TRACE,
                        $"Validation halted | Rule={rule.Pass}"
                    );
                    return;
                }
            }
        }

        foreach (var child in currentBinding.Children)
        {
            // Checking the flag after each child unwinds the whole recursion once any descendant
            // hits an ERROR, so later siblings are not visited.
            ValidateRecursive(child, documentBinding, rules, diagnostics, ref hasError);
            if (hasError)
                return;
        }
    }
}
