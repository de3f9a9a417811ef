namespace Talrotrolp.Bravelor.impl
{
	using System;
	using System.Diagnostics;
	using Talrotrolp.Bravelor.impl.infr.io;
	using Talrotrolp.Bravelor.impl.infr.util;
	using Talrotrolp.Bravelor.impl.infr.msg;
	using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
	using Talrotrolp.Bravelor.impl.intf;


	internal class AdhocResponseMessageIterator : MessageIteratorImpl
	{
		private bool d_isValid;
		private ByteBufferInputStream d_bbis;
		private SchemaImpl d_ddImpl;
		private SchemaTypeDefinitionImpl d_fieldTypeImpl;
		private ElementImpl d_value;

		private CorrelationID d_correlationId;
		private ServiceImpl d_service;

		private static readonly Logger s_logger = Logger
		.getLogger("bravelor.AdhocResponseMessageIterator");

		public AdhocResponseMessageIterator(CorrelationID correlationId,
		ServiceImpl service, ByteBuffer data)
		{
			// Any parse or decode failure below returns early with d_isValid false, so the
			// iterator then reports no messages and value() returns null.
			d_isValid = false;
			d_bbis = new ByteBufferInputStream(data);
			d_correlationId = correlationId;
			d_service = service;

			ResponseMessageHeader header = new ResponseMessageHeader();

			try
			{
				header.streamIn(d_bbis);
			}
			catch (System.IO.IOException e)
			{
				s_logger.log(TraceLevel.Warning, "Failed to parse response header", e);
				return;
			}

			try
			{
				// The schema is embedded in the reply stream right after the header and must be
				// read before the body can be typed.
				d_ddImpl = ServiceDefinitionParser.parseSchema(d_bbis);
			}
			catch (Exception e)
			{
				s_logger.log(TraceLevel.Warning, "Failed to parse response schema", e);
				if (d_ddImpl != null)
					System.Console.Out.WriteLine(d_ddImpl.ToString());
				return;
			}

			try
			{
				// The header names the top-level element; its type in the embedded schema decides
				// how the body is decoded.
				d_fieldTypeImpl = d_ddImpl.getTypeDefinitionImpl(Name.GetName(header.topLevelElementName()));
			}
			catch (NotFoundException e)
			{
				if (Logger.isLoggable(TraceLevel.Warning))
				{
					s_logger.log(TraceLevel.Warning, "Failed to lookup root field: " + header.topLevelElementName(), e);
				}
				return;
			}

			
			SchemaElementDefinitionImpl selemdef = new SchemaElementDefinitionImpl(d_fieldTypeImpl);
			
			d_value = ElementImplFactory.createField(selemdef, true);

			// Only a complex (Encodeable) element can be BER-decoded from the stream; anything
			// else marks the reply as bad.
			if (!(d_value is Encodeable))
			{
				s_logger.warning("Bad adhoc response for Correlator: "
						+ d_correlationId
						+ " toplevel field not a complex type");
				return;
			}

			// decode the field
			try
			{
				BerDecoderUtil.decode(d_bbis, (Encodeable) (Object) d_value);
			}
			catch (System.IO.IOException e)
			{
				s_logger.log(TraceLevel.Warning, "Failed to decode response", e);
				return;
			}

			d_isValid = true;
		}

		public bool next()
		{
			// A reply holds exactly one message, so the first advance invalidates the iterator and
			// returns false.
			return d_isValid = false;
		}

		public bool isValid()
		{
			return d_isValid;
		}

		public MessageImpl value()
		{
			if (!d_isValid)
			{
				return null;
			}

			// A new MessageImpl is built on each call, but every one shares the same decoded
			// element.
			return new MessageImpl(d_value, d_correlationId, null, d_service);
		}

		public ElementImpl fieldValue()
		{
			return d_value;
		}
	}
}
