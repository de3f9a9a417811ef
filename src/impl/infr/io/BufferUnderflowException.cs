/*
 * Exception type with a single parameterless constructor and no custom message.
 */
namespace Talrotrolp.Bravelor.impl.infr.io
{
    using System;
    
    internal class BufferUnderflowException : Exception
    {
        public BufferUnderflowException() : base()
        {
        }
    }
}
