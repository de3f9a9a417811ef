/*
 * Wraps a single attribute, a list of ResubscriptionResult entries, so the encodeable framework
 * can visit and fill it as an array of sequences. init creates the list, whether called from the
 * constructor or from reset. That same list object is then handed to visitors, to manipulators and
 * to callers of resubscriptionResult.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
	internal sealed class ResubscriptionResponse : EncodeableSequence, Encodeable, ICloneable
	{
		public const int NUM_ATTRIBUTES = 1;


		/// <summary>
		/// Only id 0 is known; any other id returns null instead of throwing.
		/// </summary>
		public AttributeInfo LookupAttributeInfo(int id)
		{
			switch (id)
			{
				case ATTRIBUTE_ID_RESUBSCRIPTIONRESULT:
					return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUBSCRIPTIONRESULT];

			}
			return null;
		}


		// PUBLIC METHODS
		public ResubscriptionResponse()
		{
		    init ();
		}

		public object Clone()
		{
		    throw new NotSupportedException ();
        }	

		public void reset()
		{
		    init();
		}

		public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
		{
		    switch (attributeId)
		    {
                case ATTRIBUTE_ID_RESUBSCRIPTIONRESULT:
                    // Unlike in ErrorInfo, the result of manipulateAttribute is not stored, so the
                    // field keeps the list that init created.
                    manip
                        .manipulateAttribute<ResubscriptionResult>(d_resubscriptionResult,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUBSCRIPTIONRESULT]);
			        break;		
			    default:	
							throw new ArgumentException ("Invalid attributeid: " + attributeId);
		    }
		    return EncodingConstants.SUCCESS;
		}

		public int ManipulateAttributes(AttributeManipulator manip)
		{
			
			manip
			    .manipulateAttribute<ResubscriptionResult>(d_resubscriptionResult,
			        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUBSCRIPTIONRESULT]);
			return EncodingConstants.SUCCESS;
        }

		public int AccessAttribute(AttributeVisitor visitor, int attributeId)
		{
		    switch (attributeId)
		    {
                case ATTRIBUTE_ID_RESUBSCRIPTIONRESULT:
                    visitor
                        .visitAttribute<ResubscriptionResult>(d_resubscriptionResult,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUBSCRIPTIONRESULT]);
			        break;		
			    default:	
							throw new ArgumentException ("Invalid attributeid: " + attributeId);
		    }
		    return EncodingConstants.SUCCESS;
		}

		public int AccessAttributes(AttributeVisitor visitor)
		{
			
			visitor. visitAttribute <ResubscriptionResult> (d_resubscriptionResult, 
			    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUBSCRIPTIONRESULT]);
			return EncodingConstants.SUCCESS;
        }

		/// <summary>
		/// Returns the live list, not a copy, so changes made through it show up in what visitors
		/// later see.
		/// </summary>
		public List<ResubscriptionResult> resubscriptionResult()
		{
			return d_resubscriptionResult;
		}
		public void init()
		{
			// Because reset replaces the list, a list obtained earlier from resubscriptionResult
			// no longer belongs to this object.
			d_resubscriptionResult = new List<ResubscriptionResult>();
		}

		private List<ResubscriptionResult> d_resubscriptionResult;

		public const int ATTRIBUTE_INDEX_RESUBSCRIPTIONRESULT = 0;
		public const int ATTRIBUTE_ID_RESUBSCRIPTIONRESULT = 0;

		public const String CLASS_NAME = "ResubscriptionResult";
		/// <summary>
		/// The ResubscriptionResult instance is created once, along with this static array, and
		/// shared by every ResubscriptionResponse.
		/// </summary>
		public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY =  {
			
			new AttributeInfo(
					 ATTRIBUTE_ID_RESUBSCRIPTIONRESULT,
					 ATTRIBUTE_ID_RESUBSCRIPTIONRESULT,
					"resubscriptionResult", 
					false,
					new ResubscriptionResult(),
					// This field is Choice Array or SequenceArray
					Schema.Datatype.SEQUENCE) };
	}
}
