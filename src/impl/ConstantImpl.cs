/*
 * Holds one named schema constant: a name, an optional description, a status, a declared datatype
 * and a boxed value, plus optional alternate names and user data that only the caller reads or
 * writes. The typed getters unbox the stored value to exactly the requested type, and a type
 * mismatch becomes an InvalidConversionException that names the declared datatype. Identity,
 * equality and hashing go by name only, while equalTo compares the value. The internal setters let
 * a default-constructed instance be filled in one field at a time, and Print renders the constant
 * as one indented "name = value" line.
 */
namespace Talrotrolp.Bravelor.impl
{
    using System;
    using System.IO;

    using Talrotrolp.Bravelor.impl.infr.io;

    internal sealed class ConstantImpl : Constant
    {
        /// <summary>
        /// Leaves every field at its default, so the name, description and value stay null until
        /// the internal setters fill them.
        /// </summary>
        public ConstantImpl()
        {
        }

        public ConstantImpl(Name name,
                       String desc,
                       Schema.Status status,
                       Schema.Datatype datatype,
                       Object value_Renamed)
        {
            d_name = name;
            d_description = desc;
            d_status = status;
            d_datatype = datatype;
            d_value = value_Renamed;
        }

        /// <summary>
        /// Short form for a constant with no description: the description becomes the empty string
        /// and the status ACTIVE.
        /// </summary>
        public ConstantImpl(Name name,
                       Schema.Datatype datatype,
                       Object value_Renamed)
        {
            d_name = name;
            d_description = "";
            d_status = Schema.Status.ACTIVE;
            d_datatype = datatype;
            d_value = value_Renamed;
        }

        /// <summary>
        /// A slot that belongs to the caller; no other member of this class reads or changes it.
        /// </summary>
        public override Object UserData
        {
            get { return d_userData; }
            set { d_userData = value; }
        }

        public override Name Name
        {
            get { return d_name; }
        }

        public override System.String Description
        {
            get { return d_description; }
        }

        public override Schema.Status Status
        {
            get { return d_status; }
        }

        public override Schema.Datatype Datatype
        {
            get { return d_datatype; }
        }

        public Object valueAsObject()
        {
            return d_value;
        }

        /// <summary>
        /// Unboxing needs the exact boxed type, with no widening or parsing, so each typed getter
        /// accepts only a value stored as that very type.
        /// </summary>
        public override System.Char GetValueAsChar() 
        {
            try 
            {
                System.Char c = (System.Char) (System.Object) d_value;
                return c;
            } 
            catch (System.InvalidCastException) 
            {
                throw new InvalidConversionException(
                    "Cannot convert from: " + Datatype + " to char.");
            }
        }

        /// <summary>
        /// A value boxed as Int64 or Int16 is rejected even when it would fit; a boxed 5L, for
        /// example, throws here.
        /// </summary>
        public override System.Int32 GetValueAsInt32() 
        {
            try 
            {
                System.Int32 i = (System.Int32) (System.Object) d_value;
                return i;
            } 
            catch (System.InvalidCastException) 
            {
                throw new InvalidConversionException(
                    "Cannot convert from: " + Datatype + " to Int32.");
            }
        }

        public override System.Int64 GetValueAsInt64() 
        {
            try 
            {
                System.Int64 l = (System.Int64) (System.Object) d_value;
                return l;
            } 
            catch (System.InvalidCastException) 
            {
                throw new InvalidConversionException(
                    "Cannot convert from: " + Datatype + " to Int64.");
            }
        }

        public override System.Double GetValueAsFloat64() 
        {
            try 
            {
                System.Double d = (System.Double) (System.Object) d_value;
                return d;
            } 
            catch (System.InvalidCastException) 
            {
                throw new InvalidConversionException(
                    "Cannot convert from: " + Datatype + " to Float64.");
            }
        }

        public override System.Single GetValueAsFloat32() 
        {
            try 
            {
                System.Single f = (System.Single) (System.Object) d_value;
                return f;
            } 
            catch (System.InvalidCastException) 
            {
                throw new InvalidConversionException(
                    "Cannot convert from: " + Datatype + " to Float32.");
            }
        }

        public override System.String GetValueAsString() 
        {
            try 
            {
                // A null value passes this cast and is returned as null.
                return (System.String) (System.Object) d_value;
            } 
            catch (System.InvalidCastException) 
            {
                throw new InvalidConversionException(
                    "Cannot convert from: " + Datatype + " to String.");
            }
        }

        public override Datetime GetValueAsDatetime() 
        {
            try 
            {
                Datetime dt = (Datetime) (System.Object) d_value;
                return dt;
            } 
            catch (System.InvalidCastException) 
            {
                throw new InvalidConversionException(
                    "Cannot convert from: " + Datatype + " to Date/time.");
            }
        }

        /// <summary>
        /// Returns the whole stored Datetime unchanged, as GetValueAsTime does; neither one strips
        /// a date or time part.
        /// </summary>
        public override Datetime GetValueAsDate() 
        {
            return GetValueAsDatetime();
        }

        public override Datetime GetValueAsTime() 
        {
            return GetValueAsDatetime();
        }

        /// <summary>
        /// Two constants are equal when their names are equal, even if their values, datatypes or
        /// statuses differ; any object that is not a ConstantImpl is unequal.
        /// </summary>
        public override bool Equals(System.Object obj) 
        {
            if (null == obj) 
            {
                return false;
            }

            if (obj is ConstantImpl) 
            {
                ConstantImpl t = (ConstantImpl) obj;
                return d_name.Equals(t.Name);
            }

            return false;
        }

        /// <summary>
        /// Compares the stored value, not the name, using the value's own Equals, so a boxed Int32
        /// 5 matches 5 but not 5L.
        /// </summary>
        public bool equalTo(System.Object obj) 
        {
            return d_value.Equals(obj);
        }

        internal void setDatatype(Schema.Datatype datatype) {
            d_datatype = datatype;
        }

        internal void setDescription(System.String description) {
            d_description = description;
        }

        internal void setName(Name name) {
            d_name = name;
        }

        internal void setStatus(Schema.Status status) {
            d_status = status;
        }

        internal void SetValue(Object value_Renamed) {
            d_value = value_Renamed;
        }

        /// <summary>
        /// Returns the stored array itself, so changes the caller makes show through; it is null
        /// until setAlternateNames is called.
        /// </summary>
        public Name[] getAlternateNames() 
        {
            return d_alternateNames;
        }

        internal void setAlternateNames(Name[] alternateNames) 
        {
            d_alternateNames = alternateNames;
        }

        public override int GetHashCode() {
            // Hashes the name, matching Equals, which compares names.
            return d_name == null ? 0 : d_name.GetHashCode();
        }

        public override System.String ToString() {
            return d_name.ToString();
        }

        public override void Print(System.IO.Stream output) 
        {
            // The writer is flushed but not disposed, so output stays open for the caller.
            StreamWriter streamWriter = new StreamWriter(output);
            this.Print(streamWriter);
            streamWriter.Flush();
        }

        public override void Print(System.IO.TextWriter writer) 
        {
            printProxy(new ProxyWriter(writer, 4));
        }

        /// <summary>
        /// Writes one line such as "LIMIT = 10". A status other than ACTIVE goes in parentheses
        /// right after the name, and the value is joined by string concatenation, so a null value
        /// prints nothing after "= ".
        /// </summary>
        internal void printProxy(ProxyWriter writer) 
        {
            writer.indent();
            writer.TextWriter.Write(d_name.ToString());
            if (Schema.Status.ACTIVE != d_status)
            {
                writer.TextWriter.Write("(" + 
                                 d_status.ToString() + 
                                 ")");
            }
            writer.TextWriter.Write(" = " + d_value);
            writer.newLine();
        }

        private System.Object d_userData;
        private System.Object d_value;
        private Name d_name;
        private Name[] d_alternateNames;
        private System.String d_description;
        private Schema.Status d_status;
        private Schema.Datatype d_datatype;
    }
}
