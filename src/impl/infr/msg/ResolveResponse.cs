/*
 * Wraps a single list-valued attribute, resolveResult, so that the shared encodeable codec can
 * read and write it through visitors and manipulators. Attribute id 0 and index 0 both address
 * that list. Each access or manipulate call passes the list together with its AttributeInfo, and
 * unknown ids throw ArgumentException.
 */
using System;
using System.Collections;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    class ResolveResponse : EncodeableSequence, Encodeable, ICloneable
    {
        public const int NUM_ATTRIBUTES = 1;
        //attribute indexes
        public const int ATTRIBUTE_INDEX_RESOLVE_RESULT = 0;
        public const int ATTRIBUTE_ID_RESOLVE_RESULT = 0;

        public const string CLASS_NAME = "ResolveResponse";

        /// <summary>
        /// Per-instance table describing the one attribute as a variable-size, non-array SEQUENCE
        /// whose default element is a new ResolveResult.
        /// </summary>
        private AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
        new AttributeInfo(
            ATTRIBUTE_INDEX_RESOLVE_RESULT,
            Constants.SIZE_VARIABLE,
            "resolveResult",
             /*isArray=*/ false,
             /*defaultValue*/    new ResolveResult(),
            /*nativeType=*/  Schema.Datatype.SEQUENCE)};

        ArrayList d_resolveResult;
        /// <summary>
        /// Returns the live list, so callers add or read results in place rather than through a
        /// setter.
        /// </summary>
        public ArrayList resolveResult()
        {
            return d_resolveResult;
        }

        public ResolveResponse() { init(); }

        private void init()
        {
            d_resolveResult = new ArrayList();
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_RESOLVE_RESULT:
                    {
                        visitor.visitAttribute(
                            d_resolveResult,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_RESULT]);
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
                        d_resolveResult,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_RESULT]);
            return 0;
        }

        /// <summary>
        /// Unlike the access and manipulate methods, an unknown id here returns null instead of
        /// throwing.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_INDEX_RESOLVE_RESULT:
                    {
                        return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_RESULT];
                    }
            }

            return null;
        }

        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_RESOLVE_RESULT:
                    {
                        // The manipulator's return value is not used, so only changes made to the
                        // passed list itself are kept.
                        manipulator.manipulateAttribute(
                            d_resolveResult,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_RESULT]);
                    }
                    break;
                default:
                    {
                        throw new System.ArgumentException("Invalid attributeid: " + attributeId);
                    }
            }
            return 0;
        }

        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute(
                d_resolveResult,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_RESULT]);
            return 0;
        }

        /// <summary>
        /// Replaces the list with a new empty one; a list obtained earlier from resolveResult() is
        /// no longer attached to this object.
        /// </summary>
        public void reset()
        {
            init();
        }

        /// <summary>
        /// Always throws, so this type cannot be copied through ICloneable.
        /// </summary>
        public object Clone()
        {
            throw new System.Exception("The method or operation is not implemented.");
        }
    }

}
