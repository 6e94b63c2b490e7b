/*
 * Each rule reports its ValidationPass and checks one binding, with the document binding optional.
 */
namespace SELDANOR.WhaleRider.Lang.Core;

public interface IValidationRule
{
    ValidationPass Pass { get; }  
    ValidationDiagnostic Validate(
        SchemaBinding currentBinding,
        SchemaBinding? documentBinding);
}
