using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.Definitions;

/// <summary>
/// Binary comparison operators for comparing a value to a threshold
/// </summary>
public enum BinaryComparisonOperator
{
    /// <summary>
    /// Greater than ( > )
    /// </summary>
    [System.ComponentModel.Description("Greater than ( > )")]
    [FieldPrecedence(1)]
    GREATER_THAN,

    /// <summary>
    /// Greater than or equal to ( ≥ )
    /// </summary>
    [System.ComponentModel.Description("Greater than or equal to ( ≥ )")]
    [FieldPrecedence(2)]
    GREATER_THAN_OR_EQUALS,

    /// <summary>
    /// Lower than ( < )
    /// </summary>
    [System.ComponentModel.Description("Lower than ( < )")]
    [FieldPrecedence(3)]
    LOWER_THAN,

    /// <summary>
    /// Lower than or equal to ( ≤ )
    /// </summary>
    [System.ComponentModel.Description("Lower than or equal to ( ≤ )")]
    [FieldPrecedence(4)]
    LOWER_THAN_OR_EQUALS,

    /// <summary>
    /// Equal to ( = )
    /// </summary>
    [System.ComponentModel.Description("Equal to ( = )")]
    [FieldPrecedence(5)]
    EQUALS
}
