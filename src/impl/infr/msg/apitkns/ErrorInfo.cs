using Talrotrolp.Bravelor.impl.infr.codec;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.infr.msg.apitkns;
using System;
using System.Runtime.CompilerServices;

namespace Talrotrolp.Bravelor.impl.infr.msg.apitkns
{
    #region ErrorInfo

    /// <summary>
    /// Error record carried on the wire: source, code, category, message and subcategory. Each
    /// field is reached through the visitor/manipulator callbacks so one generic encoder can read
    /// or fill it.
    /// </summary>
    internal sealed class ErrorInfo : EncodeableSequence, Encodeable, ICloneable
    {
        /*
         *  Constructor that initializes ErrorInfo object
         *  @param void
         *  @returns void
         *  @throws None
         */

        public ErrorInfo()
        {
            // The constructor and reset share init, so a fresh object and a reset one are always
            // in the same state.
            init();
        }

        /*
         *  Cloning is not supported
         *  @param void.
         *  @returns void
         *  @throws exception
         */
        public Object Clone() { throw new Exception(); }

        /*
         *  This method resets this to its default state.
         *  i.e. those that calling reset right after it is constructure
         *  @param void
         *  @returns void
         *  @throw None
         */
        public void reset()
        {
            init();
        }

        /*
         *  Manipulate attributes of this using method inherited from arguement "manip"
         *  @param - info of attributes
         *  @returns - 0
         *  @throws None
         */
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // Each manipulator call returns the field's new value, and that value is stored back.
            // Without the assignment a decoded value would be lost, because strings and ints
            // cannot be changed in place.
            d_source =
                manip.manipulateAttribute(d_source, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
            d_code =
                manip.manipulateAttribute(d_code, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE]);
            d_category =
                manip.manipulateAttribute(d_category, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY]);
            d_message =
                manip.manipulateAttribute(d_message, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE]);
            d_subcategory = manip.manipulateAttribute(d_subcategory,
                                                                 ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY]
                                                                 );

            return 0;
        }

        /*
         *  Manupulate individual attribute
         *  @param - AttributeManipulator
         *  @param - id of attribute
         *  @returns - 0
         *  @throws - when id is not one of those have been defined in static
         *  */
        public int ManipulateAttribute(AttributeManipulator manip,
                                       int attributeId)
        {
            // Dispatch is by attribute id, not by index. The two sets of constants hold the same
            // numbers here, but each case still picks the array slot by the matching INDEX
            // constant.
            switch (attributeId)
            {
                case ATTRIBUTE_ID_SOURCE:
                    d_source = manip.manipulateAttribute(d_source,
                                                          ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]
                                                          );
                    break;
                case ATTRIBUTE_ID_CODE:
                    d_code = manip.manipulateAttribute(d_code,
                                                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE]
                                                        );
                    break;
                case ATTRIBUTE_ID_CATEGORY:
                    d_category = manip.manipulateAttribute(d_category,
                                                             ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY]
                                                             );
                    break;
                case ATTRIBUTE_ID_MESSAGE:
                    d_message = manip.manipulateAttribute(d_message,
                                                           ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE]
                                                           );
                    break;
                case ATTRIBUTE_ID_SUBCATEGORY:
                    d_subcategory = manip.manipulateAttribute(
                        d_subcategory,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY]);
                    break;
                default:
                    // Any id outside 0..4 throws. LookupAttributeInfo returns null for the same
                    // ids instead.
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /*
         *  Methods that sets source
         *  @param - a string type value that want to set the source to
         *  @returns - void
         *  @throws - None
         */
        public void setSource(String source)
        {
            this.d_source = source;
        }

        /*
         *  Set code as the argument
         *  @param - a int type value
         *  @returns - void
         *  @throws - None
         */
        public void setCode(int code)
        {
            this.d_code = code;
        }

        /*
         *  Set category to the given argument
         *  @param - string value
         *  @returns - void
         *  @throws - None
         */
        public void setCategory(String category)
        {
            this.d_category = category;
        }

        /*
         *  Set error message
         *  @param  - a string type error message
         *  @returns - void
         *  @throws - None
         */
        public void setMessage(String message)
        {
            this.d_message = message;
        }

        /*
         *  Set subcategory to the given argument
         *  @param - string subcategory
         *  @returns - void
         *  @throws - None
         */
        public void setSubcategory(String subcategory)
        {
            this.d_subcategory = subcategory;
        }


        /*
         *  Visit the attribute with the given id
         *  @param - AttributeVisitor
         *  @param - attribute id
         *  @returns - 0
         *  @throws - when id is not one of those have been defined in static
         */
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            // Read-only counterpart of ManipulateAttribute. Fields are passed by value and nothing
            // is stored back.
            switch (attributeId)
            {
                case ATTRIBUTE_ID_SOURCE:
                    visitor.visitAttribute(d_source,
                                           ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]
                                          );
                    break;
                case ATTRIBUTE_ID_CODE:
                    visitor.visitAttribute(d_code, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE]);
                    break;
                case ATTRIBUTE_ID_CATEGORY:
                    visitor.visitAttribute(d_category,
                                           ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY]
                                          );
                    break;
                case ATTRIBUTE_ID_MESSAGE:
                    visitor.visitAttribute(d_message,
                                           ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE]
                                           );
                    break;
                case ATTRIBUTE_ID_SUBCATEGORY:
                    visitor.visitAttribute(d_subcategory,
                                           ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY]
                                          );
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /*
          *  Access all of its attributes
          *  @param - a visitor so that it can visit each ATTRIBUTE_INFO_ARRAY and perform visitAttribute
          *         on it
          *  @returns - 0
          *  @throws - None
          */
        public int AccessAttributes(AttributeVisitor visitor)
        {
            // Fields are visited in this fixed order (source, code, category, message,
            // subcategory). That is not the array order, which starts with code, so the visitor
            // sees them in this sequence and not by index.
            visitor.visitAttribute(d_source, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
            visitor.visitAttribute(d_code, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE]);
            visitor.visitAttribute(d_category,
                                   ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY]
                                   );
            visitor.visitAttribute(d_message, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE]);
            visitor.visitAttribute(d_subcategory,
                                   ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY]
                                  );

            return 0;
        }

        /*
         *  Access source
         *  @param - void
         *  @returns - d_source which is source string 
         *  @throws - None
         */
        public String source()
        {
            return d_source;
        }

        /*
         *  Get code
         *  @param - void
         *  @returns - d_code which is the code value
         *  @throws - None
         */
        public int code()
        {
            return d_code;
        }

        /*
         *  Get category
         *  @param - void
         *  @returns - the value of type string category
         *  @throws - None
         */
        public String category()
        {
            return d_category;
        }

        /*
         *  Get message
         *  @param - void
         *  @returns - d_message which is a message string
         *  @throws - None
         */
        public String message()
        {
            return d_message;
        }

        /*
         *  Get subcategory
         *  @param - void
         *  @returns - a string subcategory
         *  @throws - None
         */
        public String subcategory()
        {
            return d_subcategory;
        }

        /////////////////////////////////////
        //  Private Method
        ////////////////////////////////////

        /*
         *  Initialize all of its attributes in ErrorInfo object
         *  @param - void
         *  @returns -void
         *  @throws - None
         */
        private void init()
        {
            // Defaults: the three strings become empty and code becomes 0. Subcategory alone
            // becomes null, so after reset it reads as unset rather than empty.
            d_source = "";
            d_code = 0;
            d_category = "";
            d_message = "";
            d_subcategory = null;
        }

        ///////////////////////////////////////
        //  Constants
        //////////////////////////////////////
        public const int NUM_ATTRIBUTES = 5;
        /// <summary>
        /// Each INDEX constant must equal the position of its entry in ATTRIBUTE_INFO_ARRAY,
        /// because the methods below index the array with it.
        /// </summary>
        public const int ATTRIBUTE_INDEX_CODE = 0;
        public const int ATTRIBUTE_INDEX_SOURCE = 1;
        public const int ATTRIBUTE_INDEX_CATEGORY = 2;
        public const int ATTRIBUTE_INDEX_MESSAGE = 3;
        public const int ATTRIBUTE_INDEX_SUBCATEGORY = 4;
        public const int ATTRIBUTE_ID_CODE = 0;
        public const int ATTRIBUTE_ID_SOURCE = 1;
        public const int ATTRIBUTE_ID_CATEGORY = 2;
        public const int ATTRIBUTE_ID_MESSAGE = 3;
        public const int ATTRIBUTE_ID_SUBCATEGORY = 4;


        public const String CLASS_NAME = "ErrorInfo";


        ///////////////////////////////////////
        //  Private member fields declaration
        ///////////////////////////////////////
        private int d_code;
        private String d_source;
        private String d_category;
        private String d_message;
        private String d_subcategory;

        /// <summary>
        /// Entries appear in INDEX order: code at slot 0, then source, category, message,
        /// subcategory. Moving an entry breaks every ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_x]
        /// access.
        /// </summary>
        public static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[]
	    {
		   new AttributeInfo(ATTRIBUTE_INDEX_CODE,
				    1,
				    "code",false),
		   new AttributeInfo(ATTRIBUTE_INDEX_SOURCE,
				    4,
				    "source",false),
		   new AttributeInfo(ATTRIBUTE_INDEX_CATEGORY,
				    4,
				    "category",false),
		   new AttributeInfo(ATTRIBUTE_INDEX_MESSAGE,
				    4,
				    "message",false),
		     new AttributeInfo(ATTRIBUTE_INDEX_SUBCATEGORY,
				     4,
				     "subcategory",false)
	    };

        public AttributeInfo LookupAttributeInfo(int id)
        {
            // Returns null for an unknown id, where the Access and Manipulate methods throw.
            switch (id)
            {
                case ATTRIBUTE_ID_SOURCE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE];
                case ATTRIBUTE_ID_CODE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE];
                case ATTRIBUTE_ID_CATEGORY:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY];
                case ATTRIBUTE_ID_MESSAGE:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE];
                case ATTRIBUTE_ID_SUBCATEGORY:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY];
                default:
                    return null;
            }
        }



    }
    #endregion    
}
