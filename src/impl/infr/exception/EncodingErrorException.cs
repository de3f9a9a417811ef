/*
 * Application exception raised for encoding errors, with constructors for no message, a message,
 * or a message and an inner exception.
 */
using System;

namespace Talrotrolp.Bravelor.impl.infr.exception
{
	[Serializable]
	public class EncodingErrorException : ApplicationException
	{
		
		public EncodingErrorException() 
		{

		}
		
		public EncodingErrorException(string message) : base(message) 		
		{

		}

		public EncodingErrorException(string message, Exception innerException) : base(message, innerException)
		{
			
		}
	}
}
