/*
 * Holds the admin service name as one shared read-only string.
 */
namespace Talrotrolp.Bravelor.impl
{
    struct ServiceManager_Consts
    {
        public static readonly string ADMIN_SERVICE = "//jaltetra/admin";
    }
}
