/*
 * Groups a list of Host entries with a MaxNumConnections count. The constructor creates an empty
 * list, but the property can later be set to null. ToString prints each element through
 * Host.ToString, separated by commas inside brackets, and prints "[]" when the list is null or
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apinisvc
{
    internal sealed class HostGroup
    {
        public HostGroup()
        {
            this.Host = new List<Host>();
            this.MaxNumConnections = 0;
        }

        #region Getters

        public List<Host> Host { get; set; }

        public Int32 MaxNumConnections { get; set; }
        #endregion

        /// <summary>
        /// Prints this instance to a new string.
        /// </summary>
        /// <returns>A string representation of this instance.</returns>
        public override String ToString()
        {
            StringBuilder output = new StringBuilder();
            output.Append("HostGroup = {");
            string allHost = this.Host != null ? string.Join(", ", this.Host) : string.Empty;
            output.Append("Host: [" + allHost + "], ");
            output.Append(string.Format("MaxNumConnections: {0}", this.MaxNumConnections));
            output.Append("}");

            return output.ToString();
        }
    }
}
