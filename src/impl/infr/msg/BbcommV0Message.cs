/*
 * Holds int copies of three message codes that MessageTypes also defines as short.
 */
namespace Talrotrolp.Bravelor.impl.infr.msg {
	
	class BbcommV0Message
	{
		public const int CONNECTASK  = 951;
		public const int CONNECTGRANT= 952;
		public const int ALIVE       = 984;
	}
}
