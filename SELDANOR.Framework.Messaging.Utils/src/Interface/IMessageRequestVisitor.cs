namespace SELDANOR.Framework.Messaging.Interface;

/// <summary>
/// Fills transport-specific fields of an outgoing request, e.g. the FIFO group and deduplication ids.
/// </summary>
public interface IMessageRequestVisitor<T>
{
    void Visit(T messageRequest, params object[] args);
}
