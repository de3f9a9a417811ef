/*
 * Groups ConstantImpl objects under one name, status and datatype. It keeps them in an array in
 * their given order and also in a dictionary keyed by each constant's Name.ToString(). Integer
 * indexing and printing use the array, while the string and Name lookups, Keys, Values, Count and
 * enumeration use the dictionary. The public Add, Remove, Clear and the string indexer's setter
 * throw NotSupportedException. The internal find methods scan the array linearly and match by
 * name, or by raw value in findConstantByPrimitiveValue.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal
{
    internal sealed class ConstantsListImpl : ConstantsList
    {
        /// <summary>
        /// Keeps the constants in their original order; the int indexer and printProxy follow this
        /// order, but the dictionary's enumeration order is not tied to it.
        /// </summary>
        private ConstantImpl[]              d_constantsArray  = null;
        private object                      d_userData        = null;
        private Name                        d_name            = null;
        private string                      d_description     = null;
        private Schema.Status               d_status;
        private Schema.Datatype             d_datatype;

        /// <summary>
        /// Keyed by Name.ToString(). When two constants share a name, the later one replaces the
        /// earlier one here, so Count can be smaller than the array length: constants named A, B, A
        /// give an array of 3 and a Count of 2.
        /// </summary>
        private readonly Dictionary<string, Constant> d_constantsHashMap = new Dictionary<string, Constant>();

        public ConstantsListImpl() {}

        /// <summary>
        /// Needs a non-null array in which every constant has a non-null Name, because it reads
        /// Length and calls Name.ToString() on each element.
        /// </summary>
        public ConstantsListImpl(Name name, string desc, Schema.Status status, Schema.Datatype datatype, ConstantImpl[] constantList)
        {
            d_name          = name;
            d_description   = desc;
            d_status        = status;
            d_datatype      = datatype;
            d_constantsArray = constantList;

            int numConstants = constantList.Length;
            for(int i = 0; i < numConstants; ++i)
            {
                d_constantsHashMap[constantList[i].Name.ToString()] = constantList[i];
            }
        }

        public ConstantsListImpl(Name name,
                                 Schema.Datatype datatype,
                                 ConstantImpl[] constantList):this(name, "", Schema.Status.ACTIVE, datatype, constantList)
        {
        }

        public object UserData { get => d_userData;
            set => this.d_userData = value;
        }

        public Name Name => this.d_name;

        public string Description => this.d_description;

        public Schema.Status Status => this.d_status;

        public Schema.Datatype Datatype => this.d_datatype;

        /// <summary>
        /// Indexes the array, not the dictionary, so index 0 is the first constant passed in; an
        /// index out of range throws IndexOutOfRangeException.
        /// </summary>
        public Constant this[int index] => this.d_constantsArray[index];


        /// <summary>
        /// Replaces the array and writes each constant into the dictionary under its name,
        /// overwriting any entry that has the same name.
        /// </summary>
        public void setConstants(ConstantImpl[] constantList)
        {
            d_constantsArray = constantList;

            int numConstants = constantList.Length;
            for(int i = 0; i < numConstants; ++i)
            {
                d_constantsHashMap[constantList[i].Name.ToString()] = constantList[i];
            }
        }

        public void setDatatype(Schema.Datatype datatype) => d_datatype = datatype;

        public void setDescription(string description) => d_description = description;

        public void setName(Name name) => d_name = name;

        public void setStatus(Schema.Status status) => d_status = status;

        /// <summary>
        /// Uses ConstantImpl.Equals, so a constant with the same name counts as present even when
        /// its value differs.
        /// </summary>
        internal bool hasConstant(ConstantImpl constant)
        {
            for (int i = 0; i < d_constantsArray.Length; ++i)
            {
                if (d_constantsArray[i].Equals(constant))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The string indexer lets the dictionary throw KeyNotFoundException, whereas a missing
        /// name here throws NotFoundException with the name in its message.
        /// </summary>
        internal Constant getConstant(string name)
        {
            if (!d_constantsHashMap.TryGetValue(name, out Constant value))
                throw new NotFoundException("Constant for " + name + " not found");
            return value;
        }

        /// <summary>
        /// Returns the array position of the first constant with an equal name, or -1 if none
        /// matches.
        /// </summary>
        internal int findConstantIndex(ConstantImpl constant)
        {
            for (int i = 0; i < d_constantsArray.Length; ++i)
            {
                if (d_constantsArray[i].Equals(constant))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Compares each stored value with value through the stored value's Equals and returns the
        /// first match in array order, or null. The boxed types must agree, so an Int64 5 does not
        /// find a constant holding Int32 5.
        /// </summary>
        internal ConstantImpl findConstantByPrimitiveValue(Object value)
        {
            for (int i = 0; i < d_constantsArray.Length; ++i)
            {
                if (d_constantsArray[i].valueAsObject().Equals(value))
                    return d_constantsArray[i];
            }
            return null;
        }

        public ICollection<string> Keys => this.d_constantsHashMap.Keys;
        public ICollection<Constant> Values => this.d_constantsHashMap.Values;

        public Constant this[string name]
        {
            get => this.d_constantsHashMap[name];
            set => throw new NotSupportedException("Read only.");
        }

        public void Add(string name, Constant constant)
        {
            throw new NotSupportedException("Read only.");
        }

        public bool ContainsKey(string key)
        {
            return this.d_constantsHashMap.ContainsKey(key);
        }

        public bool Remove(string key)
        {
            throw new NotSupportedException("Read only.");
        }

        public bool TryGetValue(string key, out Constant constant)
        {
            return this.d_constantsHashMap.TryGetValue(key, out constant);
        }

        public int Count => this.d_constantsHashMap.Count;

        public bool IsReadOnly => true;

        public void Clear()
        {
            throw new NotSupportedException("Read only.");
        }

        void ICollection<KeyValuePair<string, Constant>>.Add(KeyValuePair<string, Constant> pair)
        {
            ((ICollection<KeyValuePair<string, Constant>>)this.d_constantsHashMap).Add(pair);
        }

        bool ICollection<KeyValuePair<string, Constant>>.Contains(KeyValuePair<string, Constant> pair)
        {
            return ((ICollection<KeyValuePair<string, Constant>>)this.d_constantsHashMap).Contains(pair);
        }

        void ICollection<KeyValuePair<string, Constant>>.CopyTo(KeyValuePair<string, Constant>[] array, int arrayIndex)
        {
           ((ICollection<KeyValuePair<string, Constant>>)this.d_constantsHashMap).CopyTo(array, arrayIndex);
        }

        bool ICollection<KeyValuePair<string, Constant>>.Remove(KeyValuePair<string, Constant> pair)
        {
            throw new NotSupportedException("Read only.");

        }

        public IEnumerator<KeyValuePair<string, Constant>> GetEnumerator()
        {
            return this.d_constantsHashMap.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((System.Collections.IEnumerable)this.d_constantsHashMap).GetEnumerator();
        }

        /// <summary>
        /// The Name overloads convert the name with ToString and then use the same dictionary as
        /// the string overloads.
        /// </summary>
        public Constant this[Name name] => this.d_constantsHashMap[name.ToString()];

        public bool ContainsKey(Name key)
        {
            return this.d_constantsHashMap.ContainsKey(key.ToString());
        }

        public bool TryGetValue(Name key, out Constant constant)
        {
            return this.d_constantsHashMap.TryGetValue(key.ToString(), out constant);
        }

        /// <summary>
        /// Flushes without disposing the writer, which leaves the caller's stream open.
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
        /// Renders through printProxy into a StringWriter; an IOException returns an empty string
        /// instead of propagating.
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
        /// <summary>
        /// Writes the name, then the status in parentheses unless it is ACTIVE, then "(datatype)
        /// {". Each constant follows one level deeper in array order, then an indented "} // End
        /// ConstantsList" and a new line. A null array prints only the opening and closing parts.
        /// </summary>
        internal void printProxy(ProxyWriter writer)
        {
            writer.indent();
            writer.TextWriter.Write(d_name.ToString());
            if (d_status != Schema.Status.ACTIVE)
            {
                writer.TextWriter.Write("(" + d_status.ToString() + ")");
            }
            writer.TextWriter.Write("(" + d_datatype.ToString() + ") {");
            writer.nextLevel();
            if (null != d_constantsArray)
            {
                int numConstants = d_constantsArray.Length;
                for (int i = 0; i < numConstants; ++i)
                {
                    d_constantsArray[i].printProxy(writer);
                }
            }
            writer.prevLevel();
            writer.indent();
            writer.TextWriter.Write("} // End ConstantsList");
            writer.newLine();
        }
    }

}
