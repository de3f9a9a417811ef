/*
 * Pairs a constraint type name with a ConstantsListImpl that holds its values, and prints the type
 * followed by that list nested one level deeper. Both are fixed at construction and exposed
 * read-only.
 */
using System.IO;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal
{
    internal sealed class ConstraintImpl : Constraint
    {
        private Name               d_type             = null;
        private ConstantsListImpl  d_constantsList    = null;


        public ConstraintImpl(Name type, ConstantsListImpl list)
        {
            d_type              = type;
            d_constantsList     = list;
        }

        public override Name ConstraintType => d_type;

        public override ConstantsList Values => d_constantsList;

        /// <summary>
        /// An IOException during rendering returns an empty string.
        /// </summary>
        public override string ToString()
        {
            try
            {
                StringWriter writer = new StringWriter();
                printProxy(new ProxyWriter(writer, 4));
                return writer.ToString();
            }
            catch (IOException)
            {
                return "";
            }
        }

        public override void Print(Stream output)
        {
            var streamWriter = new StreamWriter(output);
            Print(streamWriter);
            streamWriter.Flush();
        }

        public override void Print(TextWriter writer)
        {
            printProxy(new ProxyWriter(writer, 4));
        }

        /// <summary>
        /// A null type prints as a single space, because the null-conditional yields null and
        /// concatenation treats it as empty. d_constantsList must not be null, since its printProxy
        /// is called directly.
        /// </summary>
        internal void printProxy(ProxyWriter writer)
        {
            writer.indent();
            writer.TextWriter.Write(d_type?.ToString() + " ");
            writer.nextLevel();
            d_constantsList.printProxy(writer);
            writer.prevLevel();
        }
    }
}
