/*
 * Integer labels for the parts of an authorization message; UNKNOWN is the lowest int value.
 */
namespace Talrotrolp.Bravelor.impl.infr.msg.authorization
{
internal class AuthorizationMessagePartLabel
{
    public const int PROTOCOL_PART = 1;
    public const int PRIVILEGE_PART = 2;
    public const int APPLICATION_DATA = 3;
    public const int UNKNOWN = unchecked((int) 0x80000000);
}
}
