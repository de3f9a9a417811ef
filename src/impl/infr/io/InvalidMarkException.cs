/*
 * Exception type with a single parameterless constructor and no custom message.
 */
namespace Talrotrolp.Bravelor.impl.infr.io
{
    using System;
    
    internal class InvalidMarkException : Exception
    {
        public InvalidMarkException() : base()
        {
        }
    }
}
