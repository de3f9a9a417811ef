using System;
using System.Collections.Generic;
using System.IO;

namespace Talrotrolp.Bravelor
{
    /// <summary>
    /// A node of a message or request: a value or an array of values of a simple type, or a
    /// sequence or choice of sub-elements, described by its <see cref="SchemaElementDefinition"/>.
    /// </summary>
    public abstract class Element
    {
        public abstract Name Name { get; }
        public abstract Schema.Datatype Datatype { get; }
        public abstract SchemaElementDefinition ElementDefinition { get; }
        public abstract SchemaTypeDefinition TypeDefinition { get; }
        public abstract int NumValues { get; }
        public abstract int NumElements { get; }
        public abstract bool IsNullValue(int position);
        public abstract bool IsEqualTo(Constant constant);
        public abstract bool IsEqualTo(Constant constant, int index);
        public abstract Constant FindConstant(ConstantsList constantsList);
        public abstract Constant FindConstant(ConstantsList constantsList, int index);
        public abstract object GetValue();
        public abstract object GetValue(int index);
        public abstract bool GetValueAsBool();
        public abstract bool GetValueAsBool(int index);
        public abstract char GetValueAsChar();
        public abstract char GetValueAsChar(int index);
        public abstract int GetValueAsInt32();
        public abstract int GetValueAsInt32(int index);
        public abstract long GetValueAsInt64();
        public abstract long GetValueAsInt64(int index);
        public abstract float GetValueAsFloat32();
        public abstract float GetValueAsFloat32(int index);
        public abstract double GetValueAsFloat64();
        public abstract double GetValueAsFloat64(int index);
        public abstract string GetValueAsString();
        public abstract string GetValueAsString(int index);
        public abstract byte[] GetValueAsBytes();
        public abstract byte[] GetValueAsBytes(int index);
        public abstract Datetime GetValueAsDatetime();
        public abstract Datetime GetValueAsDatetime(int index);
        public abstract Datetime GetValueAsDate();
        public abstract Datetime GetValueAsDate(int index);
        public abstract Datetime GetValueAsTime();
        public abstract Datetime GetValueAsTime(int index);
        public abstract Constant GetValueAsEnumeration();
        public abstract Constant GetValueAsEnumeration(int index);
        public abstract Name GetValueAsName();
        public abstract Name GetValueAsName(int index);
        public abstract Element GetValueAsElement();
        public abstract Element GetValueAsElement(int index);
        public abstract bool HasElement(Name name);
        public abstract bool HasElement(Name name, bool excludeNullElements);
        public abstract bool HasElement(string name);
        public abstract bool HasElement(string name, bool excludeNullElements);
        public abstract Element GetElement(int position);
        public abstract Element GetElement(Name name);
        public abstract Element GetElement(string name);
        public abstract bool GetElementAsBool(Name name);
        public abstract bool GetElementAsBool(string name);
        public abstract char GetElementAsChar(Name name);
        public abstract char GetElementAsChar(string name);
        public abstract int GetElementAsInt32(Name name);
        public abstract int GetElementAsInt32(string name);
        public abstract long GetElementAsInt64(Name name);
        public abstract long GetElementAsInt64(string name);
        public abstract double GetElementAsFloat64(Name name);
        public abstract double GetElementAsFloat64(string name);
        public abstract float GetElementAsFloat32(Name name);
        public abstract float GetElementAsFloat32(string name);
        public abstract string GetElementAsString(Name name);
        public abstract string GetElementAsString(string name);
        public abstract byte[] GetElementAsBytes(Name name);
        public abstract byte[] GetElementAsBytes(string name);
        public abstract Datetime GetElementAsDatetime(Name name);
        public abstract Datetime GetElementAsDatetime(string name);
        public abstract Datetime GetElementAsDate(Name name);
        public abstract Datetime GetElementAsDate(string name);
        public abstract Datetime GetElementAsTime(Name name);
        public abstract Datetime GetElementAsTime(string name);
        public abstract Name GetElementAsName(Name name);
        public abstract Name GetElementAsName(string name);
        public abstract Element GetChoice();
        public abstract void Print(Stream output);
        public abstract void Print(TextWriter writer);
        public abstract Element AppendElement();
        public abstract void AppendValue(bool value);
        public abstract void AppendValue(char value);
        public abstract void AppendValue(int value);
        public abstract void AppendValue(long value);
        public abstract void AppendValue(double value);
        public abstract void AppendValue(float value);
        public abstract void AppendValue(Datetime value);
        public abstract void AppendValue(Constant value);
        public abstract void AppendValue(Name value);
        public abstract void AppendValue(string value);
        public abstract void AppendValue(byte[] value);
        internal abstract void SetElement(Name name, Element element);
        internal abstract void SetElement(string name, Element element);
        public abstract void SetElement(Name name, bool value);
        public abstract void SetElement(string name, bool value);
        public abstract void SetElement(Name name, char value);
        public abstract void SetElement(string name, char value);
        public abstract void SetElement(Name name, int value);
        public abstract void SetElement(string name, int value);
        public abstract void SetElement(Name name, long value);
        public abstract void SetElement(string name, long value);
        public abstract void SetElement(Name name, double value);
        public abstract void SetElement(string name, double value);
        public abstract void SetElement(Name name, float value);
        public abstract void SetElement(string name, float value);
        public abstract void SetElement(Name name, Datetime value);
        public abstract void SetElement(string name, Datetime value);
        public abstract void SetElement(Name name, Constant value);
        public abstract void SetElement(string name, Constant value);
        public abstract void SetElement(Name name, Name value);
        public abstract void SetElement(string name, Name value);
        public abstract void SetElement(Name name, string value);
        public abstract void SetElement(string name, string value);
        public abstract void SetElement(Name name, byte[] value);
        public abstract void SetElement(string name, byte[] value);
        public abstract Element SetChoice(Name name);
        public abstract Element SetChoice(string name);
        public abstract void SetValue(bool value);
        public abstract void SetValue(bool value, int index);
        public abstract void SetValue(char value);
        public abstract void SetValue(char value, int index);
        public abstract void SetValue(int value);
        public abstract void SetValue(int value, int index);
        public abstract void SetValue(long value);
        public abstract void SetValue(long value, int index);
        public abstract void SetValue(float value);
        public abstract void SetValue(float value, int index);
        public abstract void SetValue(double value);
        public abstract void SetValue(double value, int index);
        public abstract void SetValue(string value);
        public abstract void SetValue(string value, int index);
        public abstract void SetValue(byte[] value);
        public abstract void SetValue(byte[] value, int index);
        public abstract void SetValue(Datetime value);
        public abstract void SetValue(Datetime value, int index);
        public abstract void SetValue(Constant constant);
        public abstract void SetValue(Constant constant, int index);
        public abstract void SetValue(Name constant);
        public abstract void SetValue(Name constant, int index);
        public abstract bool IsNull { get; }
        public abstract object Clone();
        public abstract bool IsReadOnly { get; }
        public abstract bool IsArray { get; }
        public abstract bool IsComplexType { get; }

        /// <summary>
        /// The sub-elements of a sequence or choice, in order.
        /// </summary>
        public IEnumerable<Element> Elements
        {
            get
            {
                var numElements = NumElements;
                for (int i = 0; i < numElements; ++i)
                {
                    yield return GetElement(i);
                }
            }
        }
    }
}
