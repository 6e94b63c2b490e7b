/*
 * Runs a function chosen by name with string arguments and returns its result as an object.
 */
namespace SELDANOR.Framework.Service.Interface;

public interface ILambdaRunner
{
    Task<object> RunAsync(string name, Dictionary<string, string> args);
}
