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
        SEQUENCE = 0x0003,

        // Names the language core reads and writes for the same kinds. A discriminated field
        // (declared NONE) takes its shape from the chosen variant, hence UNKNOWN. Every list is
        // written as SEQUENCE; ScalarList is a kind of its own that no schema node carries.
        UNKNOWN = NONE,
        DiscriminatedMapping = UNKNOWN,
        Scalar = SCALAR,
        IDENTIFIER = SCALAR,
        Mapping = MAPPING,
        OBJECT = MAPPING,
        Sequence = SEQUENCE,
        LIST = SEQUENCE,
        MappingList = SEQUENCE,
        ScalarList = 0x0004
    }
}
