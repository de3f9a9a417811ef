/*
 * Wraps a list of 64-bit subscription handles as its only codec attribute, id 0. Construction and
 * Reset both install a new empty list. The manipulator and visitor receive that list object
 * itself, and the manipulator's return value is ignored, so any change must be made to the list in
 * place. Callers of the getter and setter share the same list by reference.
 */
using System;
using System.Collections.Generic;
using Schema = Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
internal sealed class SyncRequest : Codec.Encodable.IEncodableSequence
{
    /// <summary>
    /// Never null after init, but setSubscriptionHandlesList stores whatever it is given, null
    /// included.
    /// </summary>
    private List<long> d_subscriptionHandles;

    public const int NUM_ATTRIBUTES = 1;
    public static readonly Codec.Encodable.AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new Codec.Encodable.AttributeInfo[] {
        new Codec.Encodable.AttributeInfo(ATTRIBUTE_ID_SUBSCRIPTION_HANDLES, 0, "subscriptionHandle", false, 
            0L, Schema.Datatype.SEQUENCE) // ATTRIBUTE_INDEX_SUBSCRIPTION_HANDLES
    };

    private const int ATTRIBUTE_INDEX_SUBSCRIPTION_HANDLES = 0;
    private const int ATTRIBUTE_ID_SUBSCRIPTION_HANDLES = 0;
    public const string CLASS_NAME = "SyncRequest";

    public SyncRequest()
    {
        init();
    }

    public object CreateNewInstance()
    {
        return new SyncRequest();
    }

    public void Reset()
    {
        init();
    }

    private void init()
    {
        // A new list rather than Clear(), so a list a caller got from subscriptionHandlesList
        // before Reset keeps its elements and is no longer tied to this message.
        d_subscriptionHandles = new List<long>();
    }

    public Codec.Encodable.AttributeInfo LookupAttributeInfo(int id) 
    {
        switch (id) {
        case ATTRIBUTE_ID_SUBSCRIPTION_HANDLES:
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTION_HANDLES];
        default:
            return null;
        }
    }

    public int ManipulateAttributes(Codec.Encodable.AttributeManipulator manip)
    {
        manip.manipulateAttribute(d_subscriptionHandles, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTION_HANDLES]);
        return 0;
    }

    public int ManipulateAttribute(Codec.Encodable.AttributeManipulator manip, int attributeId)
    {
        switch (attributeId) {
        case ATTRIBUTE_ID_SUBSCRIPTION_HANDLES:
            // Unlike RouteSuccess, no new object is created here: the same list object is passed
            // on every time, and only the manipulator decides what happens to entries already in
            // it.
            manip.manipulateAttribute(d_subscriptionHandles, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTION_HANDLES]);
            break;
        default:
            throw new ArgumentException("Invalid attributeid: " + attributeId);  
        }
        return 0;
    }

    public int AccessAttribute(Codec.Encodable.AttributeVisitor visitor, int attributeId)
    {
        switch (attributeId) {
        case ATTRIBUTE_ID_SUBSCRIPTION_HANDLES:
            visitor.visitAttribute(d_subscriptionHandles, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTION_HANDLES]); 
            break;
        default:
            throw new ArgumentException("Invalid attributeid: " + attributeId);  
        }
        return 0;
    }

    public int AccessAttributes(Codec.Encodable.AttributeVisitor visitor)
    {
        visitor.visitAttribute(d_subscriptionHandles, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTION_HANDLES]);
        return 0;
    }

    public void setSubscriptionHandlesList(List<long> value)
    {
        // Stores the caller's list itself, not a copy, so later edits by either side show in both.
        d_subscriptionHandles = value;
    }

    public List<long> subscriptionHandlesList()
    {
        return d_subscriptionHandles;
    }
}
}
