/*
 * Pairs a source string with a list of usage data as a two-field sequence for the codec. The
 * manipulate methods write the manipulator's result back into the source field but only pass the
 * usage list, so that list object stays the one held by the report. init leaves source as an empty
 * string and usage data as a new empty list, and the setters replace either field outright.
 * Single-attribute access maps ids 0 and 1 to their entries and throws ArgumentException for
 * anything else.
 */
using System;
using System.Collections;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Authorization
{
    // <summary>
    //  Class to encode PermissioningReport  Sequence type
    // </summary>
    internal class PermissioningReport : IEncodableSequence
    {
        /// <summary>
        /// The usage-data entry is built with a PermissioningStats instance and
        /// Schema.Datatype.SEQUENCE; that instance is created once for the static array and shared
        /// by every report.
        /// </summary>
        public static readonly AttributeInfo [] ATTRIBUTE_INFO_ARRAY = new [] 
                                                                {                                               
                                                                     new AttributeInfo(ATTRIBUTE_INDEX_SOURCE
                                                                     ,4, "source" ,  false /* optional */)
                                                                   , new AttributeInfo(ATTRIBUTE_INDEX_USAGEDATA
                                                                     ,0, "data"
                                                                     ,false /* optional */
                                                                     ,new PermissioningStats()
                                                                     ,Schema.Datatype.SEQUENCE)
                                                                };
        /// <summary>
        /// Empty string, not null, after construction or Reset.
        /// </summary>
        private string d_source;
        private System.Collections.ArrayList d_usageData;

        // CONSTANTS
        public   const int NUM_ATTRIBUTES = 2;        

        public const int ATTRIBUTE_INDEX_SOURCE = 0;
        public const int ATTRIBUTE_INDEX_USAGEDATA = 1;

        public const int ATTRIBUTE_ID_SOURCE = 0;                  
        public const int ATTRIBUTE_ID_USAGEDATA = 1;                  

        public const string CLASS_NAME="EntitlementReport";

        // IEncodableSequence
        public AttributeInfo LookupAttributeInfo(int id) {
            // Ids other than 0 and 1 give null, whereas the manipulate and access methods throw
            // for them.
            switch (id) {
                case ATTRIBUTE_ID_SOURCE: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE];
                case ATTRIBUTE_ID_USAGEDATA: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USAGEDATA];
            }
            return null;
        }

        // CONSTRUCTOR
        public PermissioningReport() {
            init();
        }

        // IEncodable
        public Object CreateNewInstance()
        {
            return new PermissioningReport();
        }

        public void Reset()
        {
            init();
        }   

        // IEncodableSequence
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // Source is handled first and usage data second, the same order that AccessAttributes
            // uses.
            d_source = manip.manipulateAttribute(d_source,ATTRIBUTE_INFO_ARRAY[0]);
            manip.manipulateAttribute(d_usageData,ATTRIBUTE_INFO_ARRAY[1]);
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {                
            switch(attributeId) {
            case ATTRIBUTE_ID_SOURCE: d_source = manip.manipulateAttribute(d_source,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);break;
            case ATTRIBUTE_ID_USAGEDATA: manip.manipulateAttribute(d_usageData,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USAGEDATA]);break;            
            default: throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        } // ManipulateAttribute()

        // MANIPULATORS
        public void setSource(string source)
        {    
            d_source = source;
        }

        /// <summary>
        /// Stores the caller's list reference itself, so later changes the caller makes to that
        /// list show up in this report; a null argument leaves the field null until Reset.
        /// </summary>
        public void setUsageData(System.Collections.ArrayList usageData) {
            d_usageData = usageData;
        }

        // ACCESSORS   
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch(attributeId) {
            case ATTRIBUTE_ID_SOURCE: visitor.visitAttribute(d_source,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);break;
            case ATTRIBUTE_ID_USAGEDATA: visitor.visitAttribute(d_usageData,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USAGEDATA]);break;
            default: throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {                    
            visitor.visitAttribute(d_source,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
            visitor.visitAttribute(d_usageData,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USAGEDATA]);
            return 0;
        }

        public string source() {
            return d_source;
        }

        /// <summary>
        /// Returns the live list, so elements added through it become part of the report.
        /// </summary>
        public System.Collections.ArrayList usageData() {
            return d_usageData;
        }

        // PRIVATE METHODS      
        private void init()
        {                    
            d_source = "";
            d_usageData = new ArrayList();
        }
    }
}
