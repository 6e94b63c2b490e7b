namespace SELDANOR.Framework.Common.Types.Interfaces;

/// <summary>
/// Log levels; the spellings that name one level share its value.
/// </summary>
public enum RSLogLevel
{
    FULL_DEBUG,
    Trace,
    TRACE = Trace,
    Debug,
    DEBUG = Debug,
    Info,
    INFO = Info,
    Information = Info,
    Warn,
    WARN = Warn,
    Warning = Warn,
    Error,
    ERROR = Error,
    Critical
}
