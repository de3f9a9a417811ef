/*
 * Describes one open entry: an integer id, a string uts, a list of ResumeFrom elements and
 * optional DisableSubscriptionData. All four are exposed to the codec through the
 * IEncodableSequence members. The id and uts fields are exchanged with a manipulator by
 * write-back. The list and the nested object are passed as object references, and their fields are
 * not reassigned from the call. The constructor and Reset both run init, which leaves an empty
 * list and no disable data.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class Open : IEncodableSequence {
    private int d_id;
    private string d_uts;
    /// <summary>
    /// Non-null after init. setResumeFromList replaces it with the caller's list object, which this
    /// instance then shares rather than copies.
    /// </summary>
    private List<ResumeFrom> d_resumeFromList;
    /// <summary>
    /// Null unless makeDisableSubscriptionData or ManipulateAttribute for this id has created an
    /// instance; ToString checks for null to decide whether to print "Disabled".
    /// </summary>
    private DisableSubscriptionData d_disabled;

    /// <summary>
    /// Must match the four entries in ATTRIBUTE_INFO_ARRAY and the four index and id constants.
    /// </summary>
    public const int NUM_ATTRIBUTES = 4;
    /// <summary>
    /// The third entry also carries a ResumeFrom instance and Schema.Datatype.SEQUENCE, marking the
    /// list attribute's element type. The fourth entry's name string is "disableSubscriptionData",
    /// which matches the accessor rather than the DISABLED constants.
    /// </summary>
    public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
        new AttributeInfo(
             ATTRIBUTE_ID_ID,
            1,
            "id"
            ,
            false
        ),
        new AttributeInfo(
             ATTRIBUTE_ID_UTS,
            0,
            "uts"
            ,
            false
        ),
        new AttributeInfo(
             ATTRIBUTE_ID_RESUMEFROMLIST,
            0,
            "resumeFromList"
            , false
            , new ResumeFrom()
            , Schema.Datatype.SEQUENCE
        ),
        new AttributeInfo(
             ATTRIBUTE_ID_DISABLED,
            0,
            "disableSubscriptionData"
            ,
            false
        )
    };
    private const int ATTRIBUTE_INDEX_ID =  0;
    private const int ATTRIBUTE_INDEX_UTS =  1;
    private const int ATTRIBUTE_INDEX_RESUMEFROMLIST =  2;
    private const int ATTRIBUTE_INDEX_DISABLED =  3;

    private const int ATTRIBUTE_ID_ID =  0;
    private const int ATTRIBUTE_ID_UTS =  1;
    private const int ATTRIBUTE_ID_RESUMEFROMLIST =  2;
    private const int ATTRIBUTE_ID_DISABLED =  3;


        public const String CLASS_NAME = "Open";

        public Open()
    {
            init();
        }
        public Object CreateNewInstance()
		{
			return new  Open();
		}

        public void Reset()
        {
            init();
        }

        /// <summary>
        /// Allocates a new list on each call, so a list obtained earlier from resumeFromList()
        /// keeps its contents after Reset.
        /// </summary>
        private void init()
    {
        d_id = 0;
                d_uts = "";
                d_resumeFromList = new List<ResumeFrom>();
                d_disabled = null;
    }

        /// <summary>
        /// Any id outside 0–3 returns null instead of throwing.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
    {
            switch (id)
            {
            case ATTRIBUTE_ID_ID  :
                {
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID ];
                }
            case ATTRIBUTE_ID_UTS  :
                {
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UTS ];
                }
            case ATTRIBUTE_ID_RESUMEFROMLIST  :
                {
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUMEFROMLIST ];
                }
            case ATTRIBUTE_ID_DISABLED  :
                {
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DISABLED ];
                }
            }
            return null;
        }

        /// <summary>
        /// Only id and uts take the manipulator's return value. The list and d_disabled are passed
        /// as they stand, so d_disabled is null here unless disable data was made earlier.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip) 
        {
            d_id = manip.manipulateAttribute(d_id, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID ]);
            d_uts = manip.manipulateAttribute(d_uts, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UTS ]);
            manip.manipulateAttribute<ResumeFrom>(d_resumeFromList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUMEFROMLIST ]);
            manip.manipulateAttribute((IEncodable)d_disabled, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DISABLED ]);

            return 0;
        }

        public int ManipulateAttribute(
            AttributeManipulator manip,
            int attributeId)
        {
            switch (attributeId)
            {
            case ATTRIBUTE_ID_ID:
                {
                    d_id = manip.manipulateAttribute(
                        d_id,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID]);
                }
                break;
            case ATTRIBUTE_ID_UTS:
                {
                    d_uts = manip.manipulateAttribute(
                        d_uts,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UTS]);
                }
                break;
            case ATTRIBUTE_ID_RESUMEFROMLIST:
                {
                    manip.manipulateAttribute<ResumeFrom>(d_resumeFromList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUMEFROMLIST]);
                }
                break;
            case ATTRIBUTE_ID_DISABLED:
                {
                    // Any existing disable data is replaced by a fresh instance before the
                    // manipulator fills it, so its earlier content is discarded.
                    d_disabled = new DisableSubscriptionData();
                    manip.manipulateAttribute((IEncodable)d_disabled, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DISABLED]);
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
            case ATTRIBUTE_ID_ID:
                {
                    visitor.visitAttribute(
                        d_id,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID]);
                }
                break;
            case ATTRIBUTE_ID_UTS:
                {
                    visitor.visitAttribute(
                        d_uts,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UTS]);
                }
                break;
            case ATTRIBUTE_ID_RESUMEFROMLIST:
                {
                    visitor.visitAttribute<ResumeFrom>(d_resumeFromList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUMEFROMLIST]);
                }
                break;
            case ATTRIBUTE_ID_DISABLED:
                {
                    // Passes d_disabled as it stands, which is null when no disable data exists.
                    visitor.visitAttribute((IEncodable)d_disabled, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DISABLED]);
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
            visitor.visitAttribute(
                d_id,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID]);
            visitor.visitAttribute(
                d_uts,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UTS]);
            visitor.visitAttribute<ResumeFrom>(d_resumeFromList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUMEFROMLIST]);
            visitor.visitAttribute((IEncodable)d_disabled, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DISABLED]);
            return 0;
        }

        public void setId(int value) {
        d_id = value;
        }
        public int id() {
        return d_id;
    }
        public void setUts(String value) {
        d_uts = value;
        }
        public String uts() {
        return d_uts;
    }
        /// <summary>
        /// Stores the caller's reference. Later changes made through a manipulator, or by the
        /// caller, are visible on both sides.
        /// </summary>
        public void setResumeFromList(List<ResumeFrom> value) {
        d_resumeFromList = value;
        }
        public List<ResumeFrom> resumeFromList() {
        return d_resumeFromList;
    }
        /// <summary>
        /// Provides the only way to create disable data from outside. No setter takes an instance,
        /// and only Reset returns the field to null.
        /// </summary>
        public void makeDisableSubscriptionData() {
            d_disabled = new DisableSubscriptionData();
        }
        public DisableSubscriptionData disableSubscriptionData() {
        return d_disabled;
    }

        /// <summary>
        /// Relies on a non-null list, which init always supplies. For example, id 3, uts "x",
        /// disable data present and two entries prints "Id = 3, Uts = x, Disabled, ResumeFrom =
        /// {[..][..]}".
        /// </summary>
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(String.Format("Id = {0}, ", d_id));
            sb.Append("Uts = " + d_uts + ", ");
            if (d_disabled != null) {
                sb.Append("Disabled, ");
            }
            sb.Append("ResumeFrom = {");
            foreach (ResumeFrom value in d_resumeFromList)
            {
                sb.Append(String.Format("[{0}]", value));
            }
            sb.Append("}");
            return sb.ToString();
        }
    }
}
