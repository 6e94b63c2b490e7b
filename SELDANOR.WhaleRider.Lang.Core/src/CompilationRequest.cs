/*
 * Input to compilation: the YAML source and which document kind it is.
 */
using SELDANOR.WhaleRider.Contracts;

namespace SELDANOR.WhaleRider.Lang.Core;

public class CompilationRequest
{
    public required DocumentKind DocumentKind { get; init; }
    public required string YamlText { get; init; }
}
