/*
 * Single-method contract that turns a CompilationRequest into a CompilationResponse.
 */
namespace  SELDANOR.WhaleRider.Lang.Core;
public interface ICompilerService
{
    CompilationResponse Compile(CompilationRequest compilationRequest);
}
