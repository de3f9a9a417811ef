using System;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.PermissionService {
  /// <summary>
  /// This class contains information about a client service error condition.
  /// </summary>
  internal sealed class PermErrorInfo : IEncodableSequence {
    /// <summary>
    /// This method is required by the IEncodableSequence interface. It looks up AttributeInfo with
    /// the specified attributeId.
    /// </summary>
    /// <param name="id">
    /// Id of the attribute whose AttributeInfo is requested.
    /// </param>
    /// <returns>
    /// AttributeInfo object of the referred attribute. Returns null
    /// if the referred attribute is not found.
    /// </returns>
    public AttributeInfo LookupAttributeInfo(int id) {
      // Any unknown id gives null here, while AccessAttribute and ManipulateAttribute throw
      // ArgumentException for the same id.
      switch (id) {
        case (ATTRIBUTE_ID_CODE): {
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE];
          }
        case (ATTRIBUTE_ID_MESSAGE): {
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE];
          }
        case (ATTRIBUTE_ID_CATEGORY): {
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY];
          }
        case (ATTRIBUTE_ID_SUBCATEGORY): {
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY];
          }
        case (ATTRIBUTE_ID_SOURCE): {
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE];
          }
        default: return null;
      }
    }

    /// <summary> 
    /// Constructs a PermErrorInfo object.  
    /// </summary>
    public PermErrorInfo() {
      init();
    }

    /// <summary>
    /// CreateNewInstance method of IEncodable Interface
    /// </summary>
    /// <returns>new object</returns>
    public object CreateNewInstance() {
      return new PermErrorInfo();
    }

    /// <summary>
    /// Reset method of IEncodable Interface
    /// </summary>
    public void Reset() {
      init();
    }

    /// <summary>
    /// Manipulate all attributes to this object
    /// </summary>  
    /// <param name="manip"></param> 
    /// <returns> 0 on success, a negative value on error</returns>
    public int ManipulateAttributes(AttributeManipulator manip) {
      // Each field takes the value the manipulator returns, so decoding replaces the field rather
      // than changing it in place. The order is code, message, category, subcategory, source,
      // matching AccessAttributes.
      d_code = manip.manipulateAttribute(d_code, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE]);
      d_message = manip.manipulateAttribute(d_message, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE]);
      d_category = manip.manipulateAttribute(d_category, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY]);
      d_subcategory = manip.manipulateAttribute(d_subcategory, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY]);
      d_source = manip.manipulateAttribute(d_source, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
      return 0;
    }

    /// <summary>
    /// Manipulate the attribute with the specified attributeId
    /// </summary>  
    /// <param name="manip"></param> 
    /// <returns> 0 on success, a negative value on error</returns>
    public int ManipulateAttribute(AttributeManipulator manip, int attributeId) {
      switch (attributeId) {
        case (ATTRIBUTE_ID_CODE): {
            d_code = manip.manipulateAttribute(d_code, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE]);
            break;
          }
        case (ATTRIBUTE_ID_MESSAGE): {
            d_message = manip.manipulateAttribute(d_message, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE]);
            break;
          }
        case (ATTRIBUTE_ID_CATEGORY): {
            d_category = manip.manipulateAttribute(d_category, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY]);
            break;
          }
        case (ATTRIBUTE_ID_SUBCATEGORY): {
            d_subcategory = manip.manipulateAttribute(d_subcategory, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY]);
            break;
          }
        case (ATTRIBUTE_ID_SOURCE): {
            d_source = manip.manipulateAttribute(d_source, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
            break;
          }
        // An unknown id throws here instead of returning a negative code, which is the opposite of
        // what the return documentation says.
        default: throw new System.ArgumentException("Invalid attributeid: " + attributeId);
      }

      return 0;
    }

    /// <summary>
    /// Set source field
    /// </summary>
    public void setSource(String source) {
      d_source = source;
    }

    /// <summary>
    /// Set code field
    /// </summary>
    public void setCode(int code) {
      d_code = code;
    }

    /// <summary>
    /// Set category field
    /// </summary>
    public void setCategory(String category) {
      d_category = category;
    }

    /// <summary>
    /// Set message field
    /// </summary>
    public void setMessage(String message) {
      d_message = message;
    }

    /// <summary>
    /// Set subcategory field
    /// </summary>
    public void setSubcategory(String subcategory) {
      d_subcategory = subcategory;
    }

    /// <summary>
    /// AccessAttribute method for methods of IEncodableSequence 
    /// that access the attributes of the object.
    /// </summary>
    /// <param name="visitor"></param>
    /// <returns></returns>
    public int AccessAttribute(AttributeVisitor visitor, int attributeId) {
      switch (attributeId) {
        case (ATTRIBUTE_ID_CODE): {
            visitor.visitAttribute(d_code, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE]);
            break;
          }
        case (ATTRIBUTE_ID_MESSAGE): {
            visitor.visitAttribute(d_message, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE]);
            break;
          }
        case (ATTRIBUTE_ID_CATEGORY): {
            visitor.visitAttribute(d_category, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY]);
            break;
          }
        case (ATTRIBUTE_ID_SUBCATEGORY): {
            visitor.visitAttribute(d_subcategory, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY]);
            break;
          }
        case (ATTRIBUTE_ID_SOURCE): {
            visitor.visitAttribute(d_source, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
            break;
          }
        default: throw new System.ArgumentException("Invalid attributeid: " + attributeId);
      }

      return 0;
    }

    /// <summary>
    /// AccessAttributes method for methods of IEncodableSequence 
    /// that access the attributes of the object.
    /// </summary>
    /// <param name="visitor"></param>
    /// <returns></returns>
    public int AccessAttributes(AttributeVisitor visitor) {
      // All five fields are visited in array order whatever their values, including a null
      // subcategory after Reset.
      visitor.visitAttribute(d_code, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CODE]);
      visitor.visitAttribute(d_message, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_MESSAGE]);
      visitor.visitAttribute(d_category, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CATEGORY]);
      visitor.visitAttribute(d_subcategory, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBCATEGORY]);
      visitor.visitAttribute(d_source, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
      return 0;
    }

    /// <summary>
    /// Access the "source" element
    /// </summary>
    public String source() {
      return d_source;
    }

    /// <summary>
    /// Access the "code" element
    /// </summary>
    public int code() {
      return d_code;
    }

    /// <summary>
    /// Access the "category" element
    /// </summary>
    public String category() {
      return d_category;
    }

    /// <summary>
    /// Access the "message" element
    /// </summary>
    public String message() {
      return d_message;
    }

    /// <summary>
    /// Access the "subcategory" element
    /// </summary>
    public String subcategory() {
      return d_subcategory;
    }

    #region Private members
    private string d_message;
    private string d_category;
    private string d_subcategory;
    private string d_source;
    private int d_code;

    public const int NUM_ATTRIBUTES = 5;
    public const int ATTRIBUTE_INDEX_CODE = 0;
    public const int ATTRIBUTE_INDEX_MESSAGE = 1;
    public const int ATTRIBUTE_INDEX_CATEGORY = 2;
    public const int ATTRIBUTE_INDEX_SUBCATEGORY = 3;
    public const int ATTRIBUTE_INDEX_SOURCE = 4;
    public const int ATTRIBUTE_ID_CODE = 0;
    public const int ATTRIBUTE_ID_MESSAGE = 1;
    public const int ATTRIBUTE_ID_CATEGORY = 2;
    public const int ATTRIBUTE_ID_SUBCATEGORY = 3;
    public const int ATTRIBUTE_ID_SOURCE = 4;

    public const string CLASS_NAME = "PermErrorInfo";
    /// <summary>
    /// The fourth argument is false for every attribute. The array is static and readonly, so all
    /// instances share it, and its element order must match the ATTRIBUTE_INDEX constants.
    /// </summary>
    public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(
                ATTRIBUTE_ID_CODE, 
                Schema.Datatype.INT32,
                "code",
                false),
            new AttributeInfo(
                ATTRIBUTE_ID_MESSAGE, 
                Schema.Datatype.STRING,
                "message",
                false),
            new AttributeInfo(
                ATTRIBUTE_ID_CATEGORY, 
                Schema.Datatype.STRING,
                "category",
                false),
            new AttributeInfo(
                ATTRIBUTE_ID_SUBCATEGORY, 
                Schema.Datatype.STRING,
                "subcategory",
                false),
            new AttributeInfo(
                ATTRIBUTE_ID_SOURCE, 
                Schema.Datatype.STRING,
                "source",
                false) 
        };

    /// <summary>
    /// After a reset, subcategory is null while source, category and message are empty strings, so
    /// readers of subcategory() must handle null.
    /// </summary>
    void init() {
      d_source = "";
      d_code = 0;
      d_category = "";
      d_message = "";
      d_subcategory = null;
    }
    #endregion
  }
}
