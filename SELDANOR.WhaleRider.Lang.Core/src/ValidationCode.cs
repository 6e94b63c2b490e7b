/*
 * Diagnostic codes, each with a Description holding a message template whose {0} and, for some
 * codes, {1} are placeholders for arguments. The regions only group members for reading and do not
 * affect values. Members number from 0 in declaration order, INVALID_INDENTATION 0 through
 * INCOMPLETE_VALUE 16, so inserting a member mid-list shifts the numbers of every member after it.
 */
namespace  SELDANOR.WhaleRider.Lang.Core;

using System.Text.Json.Serialization;

/// <summary>
/// Code assigned to each validation result.
/// </summary>
public enum ValidationCode
{
    #region Structural

    [System.ComponentModel.Description("'{0}' Indentation is invalid")]
    INVALID_INDENTATION,

    #endregion

    #region Schema

    [System.ComponentModel.Description("'{0}' is not defined in the schema at this location")]
    UNKNOWN_KEY,

    [System.ComponentModel.Description("'{0}' appears more than once in the same mapping")]
    DUPLICATE_KEY,

    /// <summary>
    /// Takes two arguments, {0} then {1}; with 'steps' and 'mapping' the text reads 'steps' mapping
    /// structure does not match schema.
    /// </summary>
    [System.ComponentModel.Description("'{0}' {1} structure does not match schema")]
    INVALID_STRUCTURE,
    
    /// <summary>
    /// {0} is the sequence item and {1} the target that rejects a sequence, so two arguments are
    /// needed.
    /// </summary>
    [System.ComponentModel.Description("Sequence item '{0}' is not allowed here. {1} does not accept a sequence")]
    INVALID_SEQUENCE_USAGE,

    [System.ComponentModel.Description("'{0}' is not allowed for the type")]
    MISSING_VARIANT_SELECTION,
    
    [System.ComponentModel.Description("'{0}' is not allowed in this schema context")]
    FORBIDDEN_FIELD,
    #endregion

    #region Value

    [System.ComponentModel.Description("'{0}' is not one of the allowed enum values")]
    INVALID_ENUM_VALUE,

    [System.ComponentModel.Description("'{0}' value type does not match schema expectation")]
    INVALID_SCALAR_TYPE,

    #endregion

    #region Semantic

    /// <summary>
    /// Unlike DUPLICATE_NAME below, this template wraps {0} in quotes.
    /// </summary>
    [System.ComponentModel.Description("Duplicated '{0}' detected where uniqueness is required")]
    DUPLICATE_VALUE,

    [System.ComponentModel.Description("Expression syntax is invalid. Unexpected '{0}'")]
    INVALID_EXPRESSION_SYNTAX,

    /// <summary>
    /// The expected kind fills {0} and the actual kind fills {1}, in that order.
    /// </summary>
    [System.ComponentModel.Description("Expression contains a type mismatch. Expected: {0}, Actual: {1}")]
    INVALID_EXPRESSION_TYPE,

    [System.ComponentModel.Description("Duplicated {0} detected where uniqueness is required")]
    DUPLICATE_NAME,

    /// <summary>
    /// {0} is left unquoted here, as in CIRCULAR_REFERENCE below.
    /// </summary>
    [System.ComponentModel.Description("{0} is a non-existing identifier")]
    INVALID_REFERENCE,

    [System.ComponentModel.Description("{0} creates a circular dependency")]
    CIRCULAR_REFERENCE,

    #endregion

    #region Completeness

    [System.ComponentModel.Description("Required '{0}' field is missing")]
    MISSING_REQUIRED_FIELD,

    [System.ComponentModel.Description("'{0}' value was not completed")]
    INCOMPLETE_VALUE

    #endregion
}
