/*
 * Holds a topic string and a long subscription handle, and lets codec visitors and manipulators
 * reach them by attribute id. Each id is used in a switch to pick the matching AttributeInfo from
 * ATTRIBUTE_INFO_ARRAY, and that info is passed with the field value. The constructor and reset
 * both run init, so a new or reset instance has an empty topic and a handle of 0.
 */
using System;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
internal sealed class Resubscription : Talrotrolp.Bravelor.impl.infr.codec.encodeable.EncodeableSequence
{
	public const int NUM_ATTRIBUTES = 2;
	public const int ATTRIBUTE_INDEX_TOPIC_string = 0;
	public const int ATTRIBUTE_INDEX_SUBSCRIPTION_HANDLE = 1;
	public const int ATTRIBUTE_ID_TOPIC_string = 0;
	public const int ATTRIBUTE_ID_SUBSCRIPTION_HANDLE = 1;

	/// <summary>
	/// The order of entries must match the ATTRIBUTE_INDEX constants, because every lookup below
	/// indexes this array by them rather than searching it by id.
	/// </summary>
	public readonly static Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo[] {
			new Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo(ATTRIBUTE_ID_TOPIC_string, 4, "topicstring", false),
			new Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo(ATTRIBUTE_ID_SUBSCRIPTION_HANDLE, 1, "subscriptionHandle", false) };

	public const string CLASS_NAME = "Resubscription";

	private string d_topicstring;
	private long d_subscriptionHandle;

	/// <summary>
	/// Gives null for an unknown id, unlike ManipulateAttribute and AccessAttribute, which throw
	/// ArgumentException for the same input.
	/// </summary>
	public Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeInfo LookupAttributeInfo(int id)
	{
		switch (id)
		{
			case ATTRIBUTE_ID_TOPIC_string: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_string];
			case ATTRIBUTE_ID_SUBSCRIPTION_HANDLE: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTION_HANDLE];
			default: return null;
		}
	}

	public Resubscription() {
		init(); }

	public object Clone() {
		// Always throws NotSupportedException, so callers cannot copy an instance through this
		// method.
		throw new System.NotSupportedException(); }

	public void reset() {
		init(); }

	public int ManipulateAttributes(Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeManipulator manip)
	{
		// Whatever the manipulator returns replaces the field, so it can both read and overwrite
		// each value; the topic is handled before the handle, the same order AccessAttributes
		// visits them.
		d_topicstring = manip.manipulateAttribute(d_topicstring, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_string]);
		d_subscriptionHandle = manip.manipulateAttribute(d_subscriptionHandle, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTION_HANDLE]);
		return 0;
	}

	/// <summary>
	/// Handles a single attribute; an id of 2 or higher throws instead of returning a nonzero code.
	/// </summary>
	public int ManipulateAttribute(Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeManipulator manip, int attributeId)
	{
		switch (attributeId)
		{
			case ATTRIBUTE_ID_TOPIC_string: d_topicstring = manip.manipulateAttribute(d_topicstring, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_string]); break;
			case ATTRIBUTE_ID_SUBSCRIPTION_HANDLE: d_subscriptionHandle = manip.manipulateAttribute(d_subscriptionHandle, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTION_HANDLE]); break;
			default: throw new System.ArgumentException("Invalid attributeid: " + attributeId);
		}
		return 0;
	}

	public void setTopicString(string value) {
		d_topicstring = value; }

	public void setSubscriptionHandle(long value) {
		d_subscriptionHandle = value; }

	public int AccessAttribute(Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeVisitor visitor, int attributeId)
	{
		switch (attributeId)
		{
			case ATTRIBUTE_ID_TOPIC_string: visitor.visitAttribute(d_topicstring, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_string]); break;
			case ATTRIBUTE_ID_SUBSCRIPTION_HANDLE: visitor.visitAttribute(d_subscriptionHandle, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTION_HANDLE]); break;
			default: throw new System.ArgumentException("Invalid attributeid: " + attributeId);
		}
		return 0;
	}

	public int AccessAttributes(Talrotrolp.Bravelor.impl.infr.codec.encodeable.AttributeVisitor visitor)
	{
		visitor.visitAttribute(d_topicstring, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_TOPIC_string]);
		visitor.visitAttribute(d_subscriptionHandle, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTION_HANDLE]);
		return 0;
	}

	public string TopicString() {
		return d_topicstring; }

	public long subscriptionHandle() {
		return d_subscriptionHandle; }

	/// <summary>
	/// Shared by the constructor and reset; the topic becomes an empty string rather than null.
	/// </summary>
	private void init()
	{
		d_topicstring = "";
		d_subscriptionHandle = 0;
	}
}
}
