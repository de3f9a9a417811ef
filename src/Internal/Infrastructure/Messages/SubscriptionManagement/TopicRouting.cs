/*
 * Groups two lists, routed streams (id 0) and resolution notes (id 1), as one codec sequence;
 * UpdateResolution nests it as its new resolution. Both lists are created empty on construction
 * and Reset. They are passed by reference to the manipulator and visitor, and the bulk methods
 * take them in id order, streams first. The ToString text covers the routed streams only.
 */
using System;
using System.Collections.Generic;
using Schema = Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
internal sealed class TopicRouting : Codec.Encodable.IEncodableSequence
{
    /// <summary>
    /// Both list fields are non-null after init, but the setters can replace them with any list,
    /// including null.
    /// </summary>
    private List<RoutedStream> d_routedStreamList;
    private List<ResolutionNote> d_resolutionNoteList;

    public const int NUM_ATTRIBUTES = 2;
    /// <summary>
    /// Each entry carries an element instance of its list type. Because the array is static
    /// readonly, those two instances are created once and shared by all TopicRouting objects.
    /// </summary>
    public static readonly Codec.Encodable.AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new Codec.Encodable.AttributeInfo[] {
        new Codec.Encodable.AttributeInfo(ATTRIBUTE_ID_ROUTEDSTREAMLIST, 0, "routedStreamList", false, 
            new RoutedStream(), Schema.Datatype.SEQUENCE), // ATTRIBUTE_INDEX_ROUTEDSTREAMLIST
        new Codec.Encodable.AttributeInfo(ATTRIBUTE_ID_RESOLUTIONNOTELIST, 0, "resolutionNoteList", false, new ResolutionNote(), Schema.Datatype.SEQUENCE) // ATTRIBUTE_INDEX_RESOLUTIONNOTELIST
    };

    /// <summary>
    /// Indexes pick the slot in ATTRIBUTE_INFO_ARRAY, and ids are what callers pass in; here each
    /// pair has the same value, 0 and 1.
    /// </summary>
    private const int ATTRIBUTE_INDEX_ROUTEDSTREAMLIST = 0;
    private const int ATTRIBUTE_INDEX_RESOLUTIONNOTELIST = 1;
    private const int ATTRIBUTE_ID_ROUTEDSTREAMLIST = 0;
    private const int ATTRIBUTE_ID_RESOLUTIONNOTELIST = 1;
    public const string CLASS_NAME = "TopicRouting";

    public TopicRouting()
    {
        init();
    }

    public object CreateNewInstance()
    {
        return new TopicRouting();
    }

    public void Reset()
    {
        init();
    }

    private void init()
    {
        d_routedStreamList = new List<RoutedStream>();
        d_resolutionNoteList = new List<ResolutionNote>();
    }

    public Codec.Encodable.AttributeInfo LookupAttributeInfo(int id) 
    {
        switch (id) {
        case ATTRIBUTE_ID_ROUTEDSTREAMLIST:
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTEDSTREAMLIST];
        case ATTRIBUTE_ID_RESOLUTIONNOTELIST:
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLUTIONNOTELIST];
        default:
            // Ids other than 0 and 1 give null here but throw ArgumentException in
            // ManipulateAttribute and AccessAttribute.
            return null;
        }
    }

    public int ManipulateAttributes(Codec.Encodable.AttributeManipulator manip)
    {
       // The return value is ignored, so the list changes only if the manipulator edits it in
       // place.
       manip.manipulateAttribute(d_routedStreamList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTEDSTREAMLIST]);
       manip.manipulateAttribute(d_resolutionNoteList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLUTIONNOTELIST]);
        return 0;
    }

    public int ManipulateAttribute(Codec.Encodable.AttributeManipulator manip, int attributeId)
    {
        switch (attributeId) {
        case ATTRIBUTE_ID_ROUTEDSTREAMLIST:
           manip.manipulateAttribute(d_routedStreamList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTEDSTREAMLIST]);
            break;
        case ATTRIBUTE_ID_RESOLUTIONNOTELIST:
           manip.manipulateAttribute(d_resolutionNoteList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLUTIONNOTELIST]);
            break;
        default:
            throw new ArgumentException("Invalid attributeid: " + attributeId);  
        }
        return 0;
    }

    public int AccessAttribute(Codec.Encodable.AttributeVisitor visitor, int attributeId)
    {
        switch (attributeId) {
        case ATTRIBUTE_ID_ROUTEDSTREAMLIST:
           visitor.visitAttribute(d_routedStreamList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTEDSTREAMLIST]); 
            break;
        case ATTRIBUTE_ID_RESOLUTIONNOTELIST:
           visitor.visitAttribute(d_resolutionNoteList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLUTIONNOTELIST]); 
            break;
        default:
            throw new ArgumentException("Invalid attributeid: " + attributeId);  
        }
        return 0;
    }

    public int AccessAttributes(Codec.Encodable.AttributeVisitor visitor)
    {
        // Visits streams and then notes, the same order as ManipulateAttributes.
        visitor.visitAttribute(d_routedStreamList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTEDSTREAMLIST]);
        visitor.visitAttribute(d_resolutionNoteList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLUTIONNOTELIST]);
        return 0;
    }

    public override string ToString()
    {
        System.Text.StringBuilder builder=new System.Text.StringBuilder();
        builder.Append("RoutedStreamList = {");
        // Reads through the getter, so if the list was set to null this foreach throws
        // NullReferenceException.
        foreach (RoutedStream i in routedStreamList()) {
            // Two streams print as "RoutedStreamList = { 'a'  'b' } ", where a and b are each
            // stream's ToString; an empty list gives "RoutedStreamList = {} ".
            builder.Append(String.Format(" '{0}' ", i));
        }

        builder.Append("} ");

        return builder.ToString();
    }

    public void setRoutedStreamList(List<RoutedStream> value)
    {
        d_routedStreamList = value;
    }

    public List<RoutedStream> routedStreamList()
    {
        return d_routedStreamList;
    }

    /// <summary>
    /// Stores the given list by reference. ToString does not print this list.
    /// </summary>
    public void setResolutionNoteList(List<ResolutionNote> value)
    {
        d_resolutionNoteList = value;
    }

    public List<ResolutionNote> resolutionNoteList()
    {
        return d_resolutionNoteList;
    }
}
}
