/*
 * Names the three kinds of temporal value an attribute may hold: date, time or both; the private
 * constructor limits instances to these three, so comparing references is enough.
 */
namespace Talrotrolp.Bravelor {namespace Internal {namespace Infrastructure {namespace Codec {namespace Encodable {
    
	internal class DateTimeType
	{
		public static readonly DateTimeType DATE_TIME = new DateTimeType("DATE_TIME");
		public static readonly DateTimeType DATE = new DateTimeType("DATE");
		public static readonly DateTimeType TIME = new DateTimeType("TIME");

		private DateTimeType(string name)
		{
			d_name = name;
		}

		public override string ToString()
		{
			return d_name;
		}

		private string d_name;
    };

}}}}}
