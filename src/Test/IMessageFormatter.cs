/*
 * Builds a message by name: typed setters assign a field or mark it null, a push and pop pair
 * moves into a nested element and back out, and append calls add values or elements. A whole
 * message can also be supplied as an XML string.
 */
using System;

namespace Talrotrolp.Bravelor.Test
{
    /// <summary>
    /// Provides thread-safety and isolation guarantees to Element and Message.
    /// </summary>
    public interface IMessageFormatter
    {
        void SetElement ( Name name, bool value );
        void SetElement ( Name name, char value );
        void SetElement ( Name name, Int32 value );
        void SetElement ( Name name, Int64 value );
        void SetElement ( Name name, float value );
        void SetElement ( Name name, double value );
        void SetElement ( Name name, Datetime value );
        void SetElement ( Name name, String value );
        void SetElement ( Name name, byte[] value );
        /// <summary>
        /// This overload sets a Name as the value, separate from the Name that identifies the
        /// field.
        /// </summary>
        void SetElement ( Name name, Name value );

        void SetElementNull ( Name name );

        void PushElement (Name name);
        void PopElement() ;

        void AppendValue(bool value);
        void AppendValue(char value);
        void AppendValue(Int32 value);
        void AppendValue(Int64 value);
        void AppendValue(float value);
        void AppendValue(double value);
        void AppendValue(Datetime value);
        void AppendValue(String value);
        void AppendValue(Name value);

        void AppendElement();
        void FormatMessageXml(String message);
    };
}
