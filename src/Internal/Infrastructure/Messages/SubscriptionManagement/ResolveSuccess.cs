/*
 * Holds a successful resolution, a list of DataSet entries and a list of ResolutionNote entries,
 * exposed to the codec by attribute id. Ids 0 and 1 select the two lists and also index
 * ATTRIBUTE_INFO_ARRAY, and both lists are allocated by the constructor and by Reset so a
 * manipulator can fill them in place. No ToString override is defined here, so the default
 * type-name text applies.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class ResolveSuccess : IEncodableSequence
    {
        /// <summary>
        /// Both lists are shared by reference: the setters store the caller's list and the getters
        /// return the stored object.
        /// </summary>
        private List<DataSet> d_dataSetList;
        private List<ResolutionNote> d_noteList;

        /// <summary>
        /// Both entries describe lists, each passing an element instance and
        /// Schema.Datatype.SEQUENCE; their order matches the ATTRIBUTE_INDEX constants.
        /// </summary>
        public new readonly static AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
            new AttributeInfo[]
        {
         new AttributeInfo(ATTRIBUTE_ID_DATASETLIST,0,"dataSetList",false, new DataSet(),Schema.Datatype.SEQUENCE),
         new AttributeInfo(ATTRIBUTE_ID_NOTELIST,0,"noteList",false, new ResolutionNote(),Schema.Datatype.SEQUENCE),
        };
        public const int NUM_ATTRIBUTES = 2;
        private const int ATTRIBUTE_INDEX_DATASETLIST = 0;
        private const int ATTRIBUTE_INDEX_NOTELIST = 1;
        private const int ATTRIBUTE_ID_DATASETLIST = 0;
        private const int ATTRIBUTE_ID_NOTELIST = 1;

        public const string CLASS_NAME = "ResolveSuccess";

        public ResolveSuccess()
        {
            init();
        }

        public object CreateNewInstance()
        {
            return new ResolveSuccess();
        }

        public void Reset()
        {
            init();
        }

        private void init()
        {
            // New lists on each Reset detach any list a caller obtained earlier from this object.
            d_dataSetList = new List<DataSet>();
            d_noteList = new List<ResolutionNote>();
        }

        /// <summary>
        /// Unknown ids give null rather than an exception.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_DATASETLIST:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DATASETLIST];
                case ATTRIBUTE_ID_NOTELIST:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NOTELIST];
            }

            return null;
        }

        /// <summary>
        /// Data sets before notes, the same order AccessAttributes uses; returns 0.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            manip.manipulateAttribute<DataSet>((IList<DataSet>)d_dataSetList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DATASETLIST]);
            manip.manipulateAttribute<ResolutionNote>((IList<ResolutionNote>)d_noteList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NOTELIST]);

            return 0;
        }

        /// <summary>
        /// Ids other than 0 and 1 throw ArgumentException instead of returning a code.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_DATASETLIST:
                    manip.manipulateAttribute<DataSet>((IList<DataSet>)d_dataSetList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DATASETLIST]);
                    break;
                case ATTRIBUTE_ID_NOTELIST:
                    manip.manipulateAttribute<ResolutionNote>((IList<ResolutionNote>)d_noteList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NOTELIST]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_DATASETLIST:
                    visitor.visitAttribute<DataSet>((IList<DataSet>)d_dataSetList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DATASETLIST]);
                    break;
                case ATTRIBUTE_ID_NOTELIST:
                    visitor.visitAttribute<ResolutionNote>((IList<ResolutionNote>)d_noteList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NOTELIST]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }


        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute<DataSet>((IList<DataSet>)d_dataSetList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DATASETLIST]);
            visitor.visitAttribute<ResolutionNote>((IList<ResolutionNote>)d_noteList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NOTELIST]);

            return 0;
        }

        /// <summary>
        /// Stores the caller's list itself, so later changes made by either side are seen by both.
        /// </summary>
        public void setDataSetList(List<DataSet> value)
        {
            d_dataSetList = value;
        }

        public List<DataSet> dataSetList()
        {
            return d_dataSetList;
        }

        public void setNoteList(List<ResolutionNote> value)
        {
            d_noteList = value;
        }

        public List<ResolutionNote> noteList()
        {
            return d_noteList;
        }
    }
}
