/*
 * Carries a request made of a list of Open entries and an optional OpenRequestConnectivity,
 * exposed to the codec through IEncodableSequence. The list descriptor holds an Open instance with
 * the SEQUENCE datatype. The list itself is passed to manipulators and visitors by reference.
 * Connectivity is passed as it stands, except in ManipulateAttribute, which first creates a fresh
 * instance. The constructor and Reset both run init, which gives an empty list and null
 * connectivity.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class OpenRequest : IEncodableSequence {
    private List<Open> d_openList;
    private OpenRequestConnectivity d_connectivity;

    /// <summary>
    /// Must equal the two descriptor entries below and stay in step with the index and id
    /// constants.
    /// </summary>
    public const int NUM_ATTRIBUTES = 2;
    /// <summary>
    /// Order must match ATTRIBUTE_INDEX_OPENLIST and ATTRIBUTE_INDEX_CONNECTIVITY, since every
    /// method indexes this array directly.
    /// </summary>
    public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
        new AttributeInfo(
             ATTRIBUTE_ID_OPENLIST,
            0,
            "openList"
            , false
            , new Open()
            , Schema.Datatype.SEQUENCE
        ),
        new AttributeInfo(
             ATTRIBUTE_ID_CONNECTIVITY,
            0,
            "connectivity"
            ,
            false
        )
    };
    private const int ATTRIBUTE_INDEX_OPENLIST =  0;
    private const int ATTRIBUTE_INDEX_CONNECTIVITY =  1;

    private const int ATTRIBUTE_ID_OPENLIST =  0;
    private const int ATTRIBUTE_ID_CONNECTIVITY =  1;


        public const String CLASS_NAME = "OpenRequest";

        public OpenRequest()
    {
            init();
        }
        public Object CreateNewInstance()
		{
			return new  OpenRequest();
		}

        public void Reset()
        {
            init();
        }

        /// <summary>
        /// A new list is created on each call, so lists handed out earlier are not cleared by
        /// Reset.
        /// </summary>
        private void init()
    {
        d_openList = new List<Open>();
                d_connectivity = null;
    }

        /// <summary>
        /// Ids other than 0 and 1 return null rather than throwing.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
    {
            switch (id)
            {
            case ATTRIBUTE_ID_OPENLIST  :
                {
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OPENLIST ];
                }
            case ATTRIBUTE_ID_CONNECTIVITY  :
                {
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONNECTIVITY ];
                }
            }
            return null;
        }

        /// <summary>
        /// Neither field is reassigned here. d_connectivity is passed as it stands, which is null
        /// unless it was set or created earlier.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip) 
        {
            manip.manipulateAttribute<Open>(d_openList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OPENLIST ]);
            manip.manipulateAttribute((IEncodable)d_connectivity, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONNECTIVITY ]);

            return 0;
        }

        public int ManipulateAttribute(
            AttributeManipulator manip,
            int attributeId)
        {
            switch (attributeId)
            {
            case ATTRIBUTE_ID_OPENLIST:
                {
                    manip.manipulateAttribute<Open>(d_openList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OPENLIST]);
                }
                break;
            case ATTRIBUTE_ID_CONNECTIVITY:
                {
                    // Replaces any existing connectivity with a new instance before the
                    // manipulator fills it, discarding earlier content.
                    d_connectivity = new OpenRequestConnectivity();
                    manip.manipulateAttribute((IEncodable)d_connectivity, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONNECTIVITY]);
                }
                break;
            default:
                {
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
                }
            }
            return 0;
        }

        public int AccessAttribute(
            AttributeVisitor visitor,
            int attributeId)
        {
            switch (attributeId)
            {
            case ATTRIBUTE_ID_OPENLIST:
                {
                    visitor.visitAttribute<Open>(d_openList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OPENLIST]);
                }
                break;
            case ATTRIBUTE_ID_CONNECTIVITY:
                {
                    // Passes d_connectivity as it stands, so the visitor may receive null.
                    visitor.visitAttribute((IEncodable)d_connectivity, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONNECTIVITY]);
                }
                break;
            default:
                {
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
                }
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute<Open>(d_openList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_OPENLIST]);
            visitor.visitAttribute((IEncodable)d_connectivity, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONNECTIVITY]);
            return 0;
        }

        /// <summary>
        /// Stores the caller's list reference without copying, so both sides see later changes.
        /// </summary>
        public void setOpenList(List<Open> value) {
        d_openList = value;
        }
        public List<Open> openList() {
        return d_openList;
    }
        public void setConnectivity(OpenRequestConnectivity value) {
        d_connectivity = value;
        }
        public OpenRequestConnectivity connectivity() {
        return d_connectivity;
    }

        /// <summary>
        /// Null connectivity formats as empty text. A default instance prints "{ OpenList = {}
        /// Connectivity = [  ]}", and each Open entry appears inside its own square brackets.
        /// </summary>
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{");
            sb.Append(" OpenList = {");
            foreach (Open value in d_openList)
            {
                sb.Append(String.Format("[{0}]", value));
            }
            sb.Append("} ");
            sb.Append(String.Format("Connectivity = [ {0} ]", d_connectivity));
            sb.Append("}");
            return sb.ToString();
        }
    }
}
