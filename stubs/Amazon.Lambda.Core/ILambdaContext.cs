// Stand-in for the Amazon.Lambda.Core package (not served by the registry): the context a Lambda host
// hands to a function, with only the member SELDANOR.Framework.Service.Utils reads.
namespace Amazon.Lambda.Core;

public interface ILambdaContext
{
    /// <summary>
    /// Time left before the host ends the invocation.
    /// </summary>
    TimeSpan RemainingTime { get; }
}
