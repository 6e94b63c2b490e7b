/*
 * Holds single YAML-related characters as constants; since const values are copied into calling
 * code at compile time, changing one means dependents must be rebuilt.
 */
namespace SELDANOR.WhaleRider.Types.Utils
{
    public static class YamlTokens
    {
        public const char Space = ' ';
        public const char Tab = '\t';
        public const char NewLine = '\n';
        public const char CarriageReturn = '\r';
        public const char Comment = '#';
        public const char Dash = '-';
        public const char Colon = ':';
        public const char Underscore = '_';
        public const char Dot = '.';
    }
}
