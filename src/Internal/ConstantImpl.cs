/*
 * Holds one named schema constant: its name, description, status, datatype and untyped value, plus
 * optional alternate names and caller-owned user data. The public getters read fields that the
 * internal setters may change after construction, so the object can be changed from within the
 * assembly. Each GetValueAs method converts the stored value to one exact type, and a failed cast
 * becomes InvalidConversionException. Equals and GetHashCode look only at the name, while equalTo
 * compares the value. printProxy writes the single line that ConstantsListImpl prints for each of
 * its members.
 */
using System;
using System.IO;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal
{
    internal sealed class ConstantImpl : Constant
    {
        private object        d_userData         = null;
        private Name          d_name             = null;
        private object        d_value            = null;
        private Name[]        d_alternateNames   = null;
        private string        d_description      = null;
        private Schema.Status d_status;
        private Schema.Datatype d_datatype;

        public ConstantImpl() {}

        public ConstantImpl(Name                 name,
                            string               desc,
                            Schema.Status        status,
                            Schema.Datatype      datatype,
                            object               value)
        {
            d_name        = name;
            d_description = desc;
            d_status      = status;
            d_datatype    = datatype;
            d_value       = value;
        }

        /// <summary>
        /// Short form that sets an empty description and ACTIVE status.
        /// </summary>
        public ConstantImpl(Name            name,
                            Schema.Datatype datatype,
                            object          value)
        {
            d_name        = name;
            d_description = "";
            d_status      = Schema.Status.ACTIVE;
            d_datatype    = datatype;
            d_value       = value;
        }

        public override object UserData
        {
            get => d_userData;
            set => this.d_userData = value;
        }

        public override Name Name => this.d_name;

        public override string Description => this.d_description;

        public override Schema.Status Status => this.d_status;

        public override Schema.Datatype Datatype => this.d_datatype;


        /// <summary>
        /// Returns the stored object unconverted; ConstantsListImpl compares it when it searches by
        /// primitive value.
        /// </summary>
        public object valueAsObject() => d_value;

        /// <summary>
        /// Unboxing needs the boxed type to match exactly, so a value boxed as Int32 65 fails here
        /// even though 65 is a valid char code. The failure surfaces as InvalidConversionException
        /// naming the declared Datatype.
        /// </summary>
        public override char GetValueAsChar()
        {
            try
            {
                return (char)d_value;
            }
            catch (InvalidCastException)
            {
                throw new InvalidConversionException(
                    "Cannot convert from: "+Datatype+ " to char.");
            }
        }

        public override Int32 GetValueAsInt32()
        {
            try
            {
                return (Int32)d_value;
            }
            catch (InvalidCastException)
            {
                throw new InvalidConversionException(
                    "Cannot convert from: " + Datatype + " to Int32.");
            }
        }

        /// <summary>
        /// The same exact-type rule applies: a boxed Int32 such as 7 is not widened to Int64 and
        /// ends in InvalidConversionException.
        /// </summary>
        public override Int64 GetValueAsInt64()
        {
            try
            {
                return (Int64)d_value;
            }
            catch (InvalidCastException)
            {
                throw new InvalidConversionException(
                    "Cannot convert from: " + Datatype + " to Int64.");
            }
        }

        public override Double GetValueAsFloat64()
        {
            try
            {
                return (Double)d_value;
            }
            catch (InvalidCastException)
            {
                throw new InvalidConversionException(
                    "Cannot convert from: " + Datatype + " to Float64.");
            }
        }

        public override Single GetValueAsFloat32()
        {
            try
            {
                return (Single)d_value;
            }
            catch (InvalidCastException)
            {
                throw new InvalidConversionException(
                    "Cannot convert from: " + Datatype + " to Float32.");
            }
        }

        /// <summary>
        /// This is a reference cast, so a null value returns null rather than throwing; a value of
        /// any other type throws.
        /// </summary>
        public override string GetValueAsString()
        {
            try
            {
                return(string)d_value;
            }
            catch(InvalidCastException)
            {
                throw new InvalidConversionException(
                    "Cannot convert from: " + Datatype + " to String.");
            }
        }

        public override Datetime GetValueAsDatetime()
        {
            try
            {
                return (Datetime)d_value;
            }
            catch (InvalidCastException)
            {
                throw new InvalidConversionException(
                    "Cannot convert from: " + Datatype + " to Date/time.");
            }
        }
       
        /// <summary>
        /// Two constants are equal when their names are equal, whatever their values;
        /// ConstantsListImpl.hasConstant and findConstantIndex rely on this to match by name.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (obj is ConstantImpl constantImpl)
                return d_name.Equals(constantImpl.Name);
            return false;
        }

        /// <summary>
        /// Compares the stored value, not the name, using the value's own Equals, so a boxed Int32
        /// 3 does not equal a boxed Int64 3.
        /// </summary>
        public bool equalTo(object obj) => d_value.Equals(obj);

        internal void setDatatype(Schema.Datatype datatype) => d_datatype = datatype;

        internal void setDescription(string description) => d_description = description;

        internal void setName(Name name) => d_name = name;

        internal void setStatus(Schema.Status status) => d_status = status;

        internal void SetValue(object value) => d_value = value;

        public Name[] getAlternateNames()
        {
            return d_alternateNames;
        }

        internal void setAlternateNames(Name[] alternateNames)
        {
            d_alternateNames = alternateNames;
        }

        /// <summary>
        /// Hashes only the name, to agree with Equals; a constant with no name hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            return d_name == null ? 0 : d_name.GetHashCode();
        }

        public override string ToString()
        {
            return d_name.ToString();
        }

        /// <summary>
        /// The writer is flushed but not disposed, so the caller's stream stays open.
        /// </summary>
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
        /// Writes one indented line: the name, then the status in parentheses unless it is ACTIVE,
        /// then " = " and the value. A constant Foo with value 3 prints "Foo = 3" when ACTIVE and
        /// "Foo(S) = 3" for another status S.
        /// </summary>
        internal void printProxy(ProxyWriter writer)
        {
            writer.indent();
            writer.TextWriter.Write(d_name.ToString());
            if (d_status != Schema.Status.ACTIVE)
            {
                writer.TextWriter.Write("("+d_status.ToString()+")");
            }
            writer.TextWriter.Write(" = " + d_value);
            writer.newLine();
        }
    }
}
