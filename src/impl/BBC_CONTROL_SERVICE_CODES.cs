/*
 * Integer codes for control-service actions: CCS route, cancel command, cancel request, cancel
 * acknowledgement and minimum version.
 */
namespace Talrotrolp.Bravelor.impl
{
    public class BBC_CONTROL_SERVICE_CODES {
	public const int BBC_CONTROL_CCS_ROUTE          = 1;
	public const int BBC_CONTROL_CANCEL_COMMAND     = 2;
	public const int BBC_CONTROL_CANCEL_REQUEST     = 3;
	public const int BBC_CONTROL_CANCEL_ACK         = 4;
    public const int BBC_CONTROL_MIN_VERSION        = 5;
}
}
