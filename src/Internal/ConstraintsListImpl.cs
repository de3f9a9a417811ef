/*
 * Exposes a fixed set of ConstraintImpl objects as a dictionary keyed by each constraint's type
 * name, and keeps the original array for printing. Lookups by string or Name, Keys, Values, Count
 * and enumeration all use the dictionary. Add, Remove, Clear and the indexer setter throw
 * NotSupportedException. Printing wraps the output of each constraint in a "Constraints {" block.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal
{
    internal sealed class ConstraintsListImpl : ConstraintsList
    {
        private ConstraintImpl[]              d_constraintsArray    = null;
        /// <summary>
        /// Keyed by ConstraintType.ToString(). Two constraints of the same type leave only the
        /// later one here, so Count can be less than the array length while printProxy still prints
        /// both.
        /// </summary>
        private readonly Dictionary<string, Constraint> d_constraintsHashTable = new Dictionary<string, Constraint>();

        /// <summary>
        /// The array must be non-null and every constraint must have a non-null ConstraintType,
        /// because the loop reads Length and calls ToString on each type.
        /// </summary>
        public ConstraintsListImpl(ConstraintImpl[] constraintsList)
        {
            d_constraintsArray = constraintsList;
            int numConstraints = constraintsList.Length;
            for(int i = 0; i < numConstraints; ++i)
            {
                d_constraintsHashTable[constraintsList[i].ConstraintType.ToString()] = constraintsList[i];
            }
        }
        public ICollection<string> Keys => this.d_constraintsHashTable.Keys;
        public ICollection<Constraint> Values => this.d_constraintsHashTable.Values;

        /// <summary>
        /// A missing key makes the getter throw KeyNotFoundException from the dictionary; use
        /// TryGetValue to test first.
        /// </summary>
        public Constraint this[string name]
        {
            get => this.d_constraintsHashTable[name];
            set => throw new NotSupportedException("Read only.");
        }

        public void Add(string name, Constraint constant)
        {
            throw new NotSupportedException("Read only.");
        }

        public bool ContainsKey(string key)
        {
            return this.d_constraintsHashTable.ContainsKey(key);
        }

        public bool Remove(string key)
        {
            throw new NotSupportedException("Read only.");
        }

        public bool TryGetValue(string key, out Constraint constant)
        {
            return this.d_constraintsHashTable.TryGetValue(key, out constant);
        }

        public int Count => this.d_constraintsHashTable.Count;

        public bool IsReadOnly => true;

        public void Clear()
        {
            throw new NotSupportedException("Read only.");
        }

        void ICollection<KeyValuePair<string, Constraint>>.Add(KeyValuePair<string, Constraint> pair)
        {
            ((ICollection<KeyValuePair<string, Constraint>>)this.d_constraintsHashTable).Add(pair);
        }

        bool ICollection<KeyValuePair<string, Constraint>>.Contains(KeyValuePair<string, Constraint> pair)
        {
            return ((ICollection<KeyValuePair<string, Constraint>>)this.d_constraintsHashTable).Contains(pair);
        }

        void ICollection<KeyValuePair<string, Constraint>>.CopyTo(KeyValuePair<string, Constraint>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<string, Constraint>>)this.d_constraintsHashTable).CopyTo(array, arrayIndex);
        }

        bool ICollection<KeyValuePair<string, Constraint>>.Remove(KeyValuePair<string, Constraint> pair)
        {
            throw new NotSupportedException("Read only.");

        }

        /// <summary>
        /// Enumerates the dictionary's entries, so the order is not guaranteed to follow the
        /// constructor's array.
        /// </summary>
        public IEnumerator<KeyValuePair<string, Constraint>> GetEnumerator()
        {
            return this.d_constraintsHashTable.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((System.Collections.IEnumerable)this.d_constraintsHashTable).GetEnumerator();
        }

        /// <summary>
        /// Converts the Name with ToString, so it finds the same entries as the string overloads.
        /// </summary>
        public Constraint this[Name name] => this.d_constraintsHashTable[name.ToString()];

        public bool ContainsKey(Name key)
        {
            return this.d_constraintsHashTable.ContainsKey(key.ToString());
        }

        public bool TryGetValue(Name key, out Constraint constraint)
        {
            return this.d_constraintsHashTable.TryGetValue(key.ToString(), out constraint);
        }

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

        /// <summary>
        /// The writer is flushed but not disposed, so the stream stays open.
        /// </summary>
        public void Print(Stream output)
        {
            var streamWriter = new StreamWriter(output);
            Print(streamWriter);
            streamWriter.Flush();
        }

        public void Print(TextWriter writer)
        {
            printProxy(new ProxyWriter(writer, 4));
        }

        /// <summary>
        /// Writes "Constraints {" and prints each constraint one level deeper in array order. It
        /// then writes an indented "} // End ConstraintsList" and a new line.
        /// </summary>
        internal void printProxy(ProxyWriter writer)
        {
            writer.indent();
            writer.TextWriter.Write("Constraints {");
            writer.nextLevel();
            if (null != d_constraintsArray)
            {
                int numConstraints = d_constraintsArray.Length;
                for (int i = 0; i < numConstraints; ++i)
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
