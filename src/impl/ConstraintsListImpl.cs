/*
 * Read-only dictionary of constraints keyed by the text of each constraint's type, built once from
 * an array that is also kept so printing follows the given order. Lookups by string or by Name go
 * through the dictionary, with Name keys turned into text by ToString. The string-keyed Add and
 * Remove, Clear and the indexer setter throw NotSupportedException. ToString and both Print
 * overloads share printProxy, which writes a "Constraints {" block with each stored constraint one
 * level deeper.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using Talrotrolp.Bravelor;
using Talrotrolp.Bravelor.impl.infr.io;

namespace Talrotrolp.Bravelor.impl
{
    internal sealed class ConstraintsListImpl :
        ConstraintsList
    {
        /// <summary>
        /// Keeps the constructor's array in its original order for printing; the dictionary holds
        /// only one entry per distinct type text.
        /// </summary>
        private ConstraintImpl[] d_constraintsArray;
        private Dictionary<String , Constraint> d_constraintsHashTable =
            new Dictionary<String , Constraint>();

        public ConstraintsListImpl(ConstraintImpl[] constraintsList)
        {
            d_constraintsArray = constraintsList;
            int n = constraintsList.Length;
            for (int i = 0; i < n; i++)
            {
                // A later constraint with the same type text overwrites an earlier one in the
                // dictionary, but both stay in the array: two constraints of one type give Count 1
                // yet both are printed.
                d_constraintsHashTable[constraintsList[i].ConstraintType.ToString()] = (Constraint)constraintsList[i];
            }
        }
        public ICollection<String> Keys
        {
            get { return d_constraintsHashTable.Keys; }
        }

        public ICollection<Constraint> Values
        {
            get { return d_constraintsHashTable.Values; }
        }

        public Constraint this[String name]
        {
            get
            {
                // A missing key throws KeyNotFoundException, as the dictionary indexer does;
                // TryGetValue or ContainsKey probe without throwing.
                return d_constraintsHashTable[name];
            }
            set
            {
                throw new NotSupportedException("Read only.");
            }
        }

        public void Add(String name, Constraint constant)
        {
            throw new System.NotSupportedException("Read only.");
        }

        public bool ContainsKey(String key)
        {
            return d_constraintsHashTable.ContainsKey(key);
        }

        public bool Remove(String key)
        {
            throw new System.NotSupportedException("Read only.");
        }

        public bool TryGetValue(String key, out Constraint constant)
        {
            return d_constraintsHashTable.TryGetValue(key, out constant);
        }
        public int Count
        {
            get { return d_constraintsHashTable.Count; }
        }

        public bool IsReadOnly
        {
            // Always true, matching the throwing mutators.
            get { return true; }
        }

        public void Clear()
        {
            throw new System.NotSupportedException("Read only.");
        }
        #region For ICollection<System.Collections.Generic.KeyValuePair<String,Constraint>> interface

        void ICollection<KeyValuePair<String, Constraint>>.Add(KeyValuePair<String, Constraint> pair)
        {
            ((ICollection<KeyValuePair<String, Constraint>>)d_constraintsHashTable).Add(pair);
        }

        Boolean ICollection<KeyValuePair<String, Constraint>>.Contains(KeyValuePair<String, Constraint> pair)
        {
            return ((ICollection<KeyValuePair<String, Constraint>>)d_constraintsHashTable).Contains(pair);
        }

        void ICollection<KeyValuePair<String, Constraint>>.CopyTo(KeyValuePair<String, Constraint>[] array, Int32 arrayIndex)
        {
            ((ICollection<KeyValuePair<String, Constraint>>)d_constraintsHashTable).CopyTo(array, arrayIndex);
        }

        Boolean ICollection<KeyValuePair<String, Constraint>>.Remove(KeyValuePair<String, Constraint> pair)
        {
            throw new System.NotSupportedException("Read only.");
        }

        public IEnumerator<KeyValuePair<String, Constraint>> GetEnumerator()
        {
            // The dictionary's enumerator is returned boxed as the generic interface, so
            // enumeration follows dictionary order rather than array order.
            return (IEnumerator<KeyValuePair<String, Constraint>>)d_constraintsHashTable.GetEnumerator();
        }
        #endregion
        #region For IEnumerable interface
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((System.Collections.IEnumerable)d_constraintsHashTable).GetEnumerator();
        }
        #endregion

        public Constraint this[Name name]
        {
            get
            {
                // Name keys are looked up by their text, so they match entries whose constraint
                // type text is identical.
                return d_constraintsHashTable[name.ToString()];
            }
        }

        public bool ContainsKey(Name key)
        {
            return d_constraintsHashTable.ContainsKey(key.ToString());
        }

        public bool TryGetValue(Name key, out Constraint constraint)
        {
            return d_constraintsHashTable.TryGetValue(key.ToString(), out constraint);
        }

        public override String ToString()
        {
            try
            {
                // Renders with an indent step of 4 into a string; an IOException while printing
                // yields an empty string instead.
                StringWriter writer = new StringWriter();
                printProxy(new ProxyWriter(writer, 4));
                return writer.ToString();
            }
            catch (IOException)
            {
                return "";
            }
        }

        public void Print(System.IO.Stream output)
        {
            // The StreamWriter is flushed but not disposed here, so the caller's stream stays
            // open.
            System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(output);
            this.Print(streamWriter);
            streamWriter.Flush();
        }

        public void Print(System.IO.TextWriter writer)
        {
            printProxy(new ProxyWriter(writer, 4));
        }

        internal void printProxy(ProxyWriter writer)
        {
            // The opening line goes at the current indent, nested constraints print one level
            // deeper, and prevLevel restores the indent before the closing line.
            writer.indent();
            writer.TextWriter.Write("Constraints {");
            writer.nextLevel();

            if (d_constraintsArray != null)
            {
                for (int i = 0; i < d_constraintsArray.Length; ++i)
                {
                    d_constraintsArray[i].printProxy(writer);
                }
            }

            writer.prevLevel();
            writer.indent();
            writer.TextWriter.Write("} // End ConstraintsList");
            writer.newLine();
        }
    }
}
