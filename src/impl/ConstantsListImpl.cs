/*
 * Holds a named, typed list of constants in two forms: an array in the order given and a
 * dictionary keyed by each constant's name string. The constructors and setConstants fill both.
 * Positional lookups, the internal search helpers and printing walk the array, while the
 * IDictionary members, Count and enumeration read the dictionary. The public mutating dictionary
 * members throw NotSupportedException, so the set of constants is changed through setConstants.
 * The Print overloads and ToString all go through printProxy, which writes this list's header and
 * then has each constant print itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Talrotrolp.Bravelor.impl.infr.io;


namespace Talrotrolp.Bravelor.impl
{
    /*
     * Implements a collection of Constants
     */
    sealed class ConstantsListImpl : ConstantsList, IDictionary<String, Constant>
    {
        #region Public Methods

        // Constructor
        public ConstantsListImpl()
        {
        }


        // Constructor
        public ConstantsListImpl(Name name, 
                                string desc,
                                Schema.Status status,
                                Schema.Datatype datatype,
                                ConstantImpl[] constantList)
        {
            d_name = name;
            d_description = desc;
            d_status = status;
            d_datatype = datatype;
            d_constantsArray = constantList;

            // A null constant list throws at its Length here. Each constant is stored under
            // Name.ToString(), so if two constants share a name the later one replaces the earlier
            // in the dictionary while the array keeps both, and Count then is smaller than the
            // array length.
            for (int i = 0, constantListLen = constantList.Length; i < constantListLen; ++i) {
                d_constantsHashMap[constantList[i].Name.ToString()] = (Constant)constantList[i];
            }
        }


        // Constructor
        public ConstantsListImpl(Name name,
                                Schema.Datatype datatype,
                                ConstantImpl[] constantList)
            : this(name, "", Schema.Status.ACTIVE, datatype, constantList)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Caller-owned slot; nothing else in this class reads or writes it.
        /// </summary>
        public object UserData {
            get { return d_userData; }
            set { d_userData = value; }
        }



        public Name Name {
            get { return d_name; }
        }

        public string Description {
            get { return d_description; }
        }
       
        public Schema.Status Status {
            get { return d_status; }
        }
        
        public Schema.Datatype Datatype {
            get { return d_datatype; }
        }

        //
        // indexed access functions
        //
        public Constant this[int index] {
            // Reads the array, not the dictionary, so indexes follow the order the constants were
            // passed in; an index outside the array throws IndexOutOfRangeException.
            get { return d_constantsArray[index]; }
        }


        /// <summary>
        /// Replaces the array and adds or overwrites dictionary entries by name; the dictionary is
        /// not cleared first.
        /// </summary>
        public void setConstants(ConstantImpl[] constantList)
        {
            d_constantsArray = constantList;

            for (int i = 0, constantListLen = constantList.Length; i < constantListLen; ++i) {
                d_constantsHashMap[constantList[i].Name.ToString()] = (Constant)constantList[i];
            }
        }

        public void setDatatype(Schema.Datatype datatype)
        {
            d_datatype = datatype;
        }

        public void setDescription(string description)
        {
            d_description = description;
        }

        public void setName(Name name)
        {
            d_name = name;
        }

        public void setStatus(Schema.Status status)
        {
            d_status = status;
        }

        #endregion

        #region Internal Methods

        // Return true if the specified constant is found in this instance.
        internal bool hasConstant(ConstantImpl constant)
        {
            // Linear scan using ConstantImpl.Equals that stops at the first match.
            for (int i = 0; i < d_constantsArray.Length; ++i) {
                if (d_constantsArray[i].Equals(constant)) {
                    return true;
                }
            }
            return false;
        }


        // Find array index of constant 
        // If failed, return -1;
        internal int findConstantIndex(ConstantImpl constant) {
            // Same scan as hasConstant but reports the position; with equal entries at indexes 1
            // and 3 it returns 1.
            for (int i = 0; i < d_constantsArray.Length; ++i) {
                if (d_constantsArray[i].Equals(constant)) {
                    return i;
                }
            }
            return -1;
        }

        // Find constant with value in array
        internal ConstantImpl findConstantByPrimitiveValue(object value) {
            // Equals is called on each stored value, so boxed numbers must agree in type as well
            // as value: a stored Int32 5 does not match a passed Int64 5. Returns null when
            // nothing matches.
            for(int i=0; i<d_constantsArray.Length; ++i) {
                if(d_constantsArray[i].valueAsObject().Equals(value)) {
                    return d_constantsArray[i];
                }
            }
            return null;
        }
        #endregion


        #region IDictionary<string, Constant> interface implementation

        /// <summary>
        /// Keys and Values are the dictionary's own collections, so their order is the dictionary's
        /// and need not match the array order used by this[int].
        /// </summary>
        public ICollection<String> Keys {
            get {
                return d_constantsHashMap.Keys;
            }
        }

        public ICollection<Constant> Values {
            get {
                return d_constantsHashMap.Values;
            }
        }

        /// <summary>
        /// An absent name throws KeyNotFoundException; TryGetValue tests for a name without an
        /// exception.
        /// </summary>
        public Constant this[String name] {
            get {
                return d_constantsHashMap[name];
            }
            set {
                // The setter always throws; entries come only from the constructors and
                // setConstants.
                throw new NotSupportedException("Read only.");
            }
        }

        public void Add(String name, Constant constant) {
            throw new NotSupportedException("Read only.");
        }

        public bool ContainsKey(String key) {
            return d_constantsHashMap.ContainsKey(key);
        }

        public bool Remove(String key) {
            throw new NotSupportedException("Read only.");
        }

        public bool TryGetValue(String key, out Constant constant) {
            return d_constantsHashMap.TryGetValue(key, out constant);
        }

        #endregion

        #region ICollection<KeyValuePair<string, Constant>> interface implementation

        /// <summary>
        /// Counted from the dictionary, so a name shared by several constants counts once.
        /// </summary>
        public int Count {
            get { return d_constantsHashMap.Count; }
        }

        /// <summary>
        /// Reports read-only, matching Add, Remove, Clear and the indexer setter, which all throw.
        /// </summary>
        public bool IsReadOnly {
            get { return true; }
        }

        public void Clear() {
            throw new NotSupportedException("Read only.");
        }

        #endregion

        #region ICollection<KeyValuePair<string, Constant>> interface private implementation

        // ICollection<KeyValuePair<K, V>> interface        
        void ICollection<KeyValuePair<String, Constant>>.Add(KeyValuePair<String, Constant> pair) {
            ((ICollection<KeyValuePair<String, Constant>>)d_constantsHashMap).Add(pair);
        }

        /// <summary>
        /// A pair is found only when both the key and the stored Constant match under the default
        /// equality for KeyValuePair.
        /// </summary>
        bool ICollection<KeyValuePair<String, Constant>>.Contains(KeyValuePair<String, Constant> pair) {
            return ((ICollection<KeyValuePair<String, Constant>>)d_constantsHashMap).Contains(pair);
        }

        void ICollection<KeyValuePair<String, Constant>>.CopyTo(KeyValuePair<String, Constant>[] array, int arrayIndex) {
            ((ICollection<KeyValuePair<String, Constant>>)d_constantsHashMap).CopyTo(array, arrayIndex);
        }

        bool ICollection<KeyValuePair<String, Constant>>.Remove(KeyValuePair<String, Constant> pair) {
            throw new NotSupportedException("Read only.");
        }

        public IEnumerator<KeyValuePair<String, Constant>> GetEnumerator() {
            // The dictionary's enumerator is a struct that implements
            // IEnumerator<KeyValuePair<String, Constant>>, so the as cast boxes it and does not
            // yield null.
            return d_constantsHashMap.GetEnumerator() as IEnumerator<KeyValuePair<String, Constant>>;
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return d_constantsHashMap.GetEnumerator() as IEnumerator;
        }
        #endregion

        #region Extensions to IDictionary

        /// <summary>
        /// The Name overloads convert the key with ToString, the same form used when the dictionary
        /// was filled.
        /// </summary>
        public Constant this[Name name] {
            get {
                return d_constantsHashMap[name.ToString()];
            }
        }

        public bool ContainsKey(Name key) {
            return d_constantsHashMap.ContainsKey(key.ToString());
        }

        public bool TryGetValue(Name key, out Constant constant) {
            return d_constantsHashMap.TryGetValue(key.ToString(), out constant);
        }
        #endregion

        #region Output functions

        // Print the description of this object to the specified output
        // 'stream', indenting nested levels by 4 spaces.
        public void Print(Stream output) {
            // The writer is flushed but not disposed, so the caller's stream stays open
            // afterwards.
            StreamWriter writer = new StreamWriter(output);
            Print(writer);
            writer.Flush();
        }
        public void Print(TextWriter writer) {
            // The 4 given to ProxyWriter is the indent width for each nested level.
            printProxy(new ProxyWriter(writer, 4));
        }

        // Return a human-readable string representation of this object.
        public override string ToString()
        {
            try
            {
                // A StringWriter collects the same text that Print would send to a stream.
                StringWriter writer = new StringWriter();
                printProxy(new ProxyWriter(writer, 4));
                return writer.ToString();
            }
            catch (IOException)
            {
                // An IOException raised while printing yields an empty string instead of
                // propagating.
                return "";
            }
        }

        // Output BaseType in a format appropriate for a stream
        internal void printProxy(ProxyWriter writer)
        {
            // The header is the name, then the status in parentheses only when it is not ACTIVE,
            // then the datatype in parentheses and an opening brace; for the name Codes with
            // status ACTIVE it reads Codes, an opening parenthesis, the datatype's enum name, and
            // ") {".
            writer.indent();
            writer.TextWriter.Write(d_name.ToString());
            if (d_status != Schema.Status.ACTIVE) {
                writer.TextWriter.Write("(" + d_status + ")");
            }
            writer.TextWriter.Write("(" + d_datatype + ") {");
            writer.nextLevel();
            
            // The array is null after the parameterless constructor until setConstants is called;
            // then only the header and closing line are written.
            if (d_constantsArray != null) {
                for (int i = 0; i < d_constantsArray.Length; i++) {
                    d_constantsArray[i].printProxy(writer);
                }
            }
            
            // Stepping back to this list's level before indent puts the closing line in line with
            // the header.
            writer.prevLevel();
            writer.indent();
            writer.TextWriter.Write("} // End ConstantsList");
            writer.newLine();
        }

        #endregion

        #region Private members

        /// <summary>
        /// The dictionary serves name lookups, Count and enumeration, while the array serves
        /// positional access, the searches and printing, so both are written together by the
        /// constructors and setConstants.
        /// </summary>
        private Dictionary<String, Constant> d_constantsHashMap = new Dictionary<String, Constant>();
        private ConstantImpl[] d_constantsArray;

        private object d_userData;
        private Name d_name;
        private string d_description;
        private Schema.Status d_status;
        private Schema.Datatype d_datatype;


        #endregion
    }
}
