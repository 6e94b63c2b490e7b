/*
 * Validates a bound document; passes is a ValidationPass flag value, so several passes combine in
 * one call.
 */
namespace SELDANOR.WhaleRider.Lang.Core;

public interface IDocumentValidator
{
    ValidationResult Validate(
        SchemaBindingContext bindingContext,
        ValidationPass passes
    );
}
