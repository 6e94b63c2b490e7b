/*
 * Defines the six role-style policy names, three at platform level and three at customer level, as
 * string constants so policies can be matched by name.
 */
namespace SELDANOR.Framework.Service.Utils.Types
{
    public class PolicyType
    {
        public const string PLATFORM_SUPER_ADMIN = "platform_super_admin";
        public const string PLATFORM_ADMIN = "platform_admin";
        public const string PLATFORM_USER = "platform_user";
        public const string CUSTOMER_SUPER_ADMIN = "customer_super_admin";
        public const string CUSTOMER_ADMIN = "customer_admin";
        public const string CUSTOMER_USER = "customer_user";
    }
}
