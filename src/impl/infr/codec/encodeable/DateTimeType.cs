/*
 * Three fixed named instances (DATE_TIME, DATE, TIME) serve as enum-like values compared by
 * reference; the private constructor allows no others, and ToString gives the name.
 */
namespace Talrotrolp.Bravelor.impl.infr.codec.encodeable
{
    /// <summary>
    /// Summary description for DateTimeType.
    /// </summary>
    internal class DateTimeType
    {
        string d_name;
        
        private DateTimeType(string name)
        {
            this.d_name = name;
        }

        public static readonly DateTimeType DATE_TIME = new DateTimeType("DATE_TIME");

        public static readonly DateTimeType DATE = new DateTimeType("DATE");

        public static readonly DateTimeType TIME = new DateTimeType("TIME");

        public override string ToString()
        {
            return d_name;
        }
    }
}
