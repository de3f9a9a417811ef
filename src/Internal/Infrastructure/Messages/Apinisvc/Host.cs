/*
 * Plain data holder for one host entry, with a name, a hostname, a 16-bit port and a priority; it
 * has no codec hooks. The constructor starts the strings empty and the numbers at zero. For a new
 * instance with both names set, ToString prints text such as "Host = {Name: a, Hostname: b, Port:
 * 0, Priority: 0}".
 */
using System;
using System.Linq;
using System.Text;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apinisvc
{
    internal sealed class Host
    {
        public Host()
        {
            Name = string.Empty;
            Hostname = string.Empty;
            Port = 0;
            Priority = 0;
        }

        #region Getters

        public String Name { get; set; }

        public String Hostname { get; set; }

        public Int16 Port { get; set; }

        public Int32 Priority { get; set; }
        #endregion

        /// <summary>
        /// Prints this instance to a new string.
        /// </summary>
        /// <returns>A string representation of this instance.</returns>
        public override String ToString()
        {
            StringBuilder output = new StringBuilder();
            output.Append("Host = {");
            output.Append("Name: " + this.Name + ", ");
            output.Append("Hostname: " + this.Hostname + ", ");
            output.Append(string.Format("Port: {0}, ", this.Port));
            output.Append(string.Format("Priority: {0}", this.Priority));
            output.Append("}");

            return output.ToString();
        }
    }
}
