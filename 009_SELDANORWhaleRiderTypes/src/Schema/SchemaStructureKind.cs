namespace SELDANOR.WhaleRider.Types.Schema
{
    /// <summary>
    /// Explicit values pin the stored numbers. NONE is zero and the default.
    /// </summary>
    public enum SchemaStructureKind
    {
        NONE = 0x0000,
        SCALAR = 0x0001,
        MAPPING = 0x0002,
        SEQUENCE = 0x0003
    }
}
