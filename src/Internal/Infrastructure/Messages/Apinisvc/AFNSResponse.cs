/*
 * Wraps a single list of AFNNode records, exposed to the codec as attribute 0. The list's metadata
 * carries an AFNNode instance and Schema.Datatype.SEQUENCE. Every read or write passes the list
 * object itself to the visitor or manipulator and never assigns a new one, so the list created by
 * Init, or one given to SetAfnNodes, is the one that gets filled.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using System;
using System.Text;
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apinisvc {

internal sealed class AFNSResponse : IEncodableSequence, IEncodable
{
    public AFNSResponse() {
        Init();
    }

    Object IEncodable.CreateNewInstance() {
        return new AFNSResponse();
    }

    void IEncodable.Reset() {
        Init();
    }

    public const int NUM_ATTRIBUTES = 1;

    const int ATTRIBUTE_ID_AFNNODES = 0;
    const int ATTRIBUTE_INDEX_AFNNODES = 0;

    /// <summary>
    /// The AFNNode passed here is a single instance held by the static metadata, so all
    /// AFNSResponse objects share it.
    /// </summary>
    public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new AttributeInfo[] {
        new AttributeInfo(ATTRIBUTE_ID_AFNNODES, 0, "afnNodes", false, new AFNNode(), Schema.Datatype.SEQUENCE)
    };

    /// <summary>
    /// Returns the live list, so a caller that adds or removes nodes changes this response;
    /// SetAfnNodes replaces the reference that the codec methods work on.
    /// </summary>
    public List<AFNNode> afnNodes() { return d_afnNodes; }
    public void    SetAfnNodes(List<AFNNode> afnNodes) { d_afnNodes = afnNodes; }

    AttributeInfo IEncodableSequence.LookupAttributeInfo(int attributeId) {
        switch (attributeId) {
        case ATTRIBUTE_ID_AFNNODES:
            return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AFNNODES];
        }
        throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
    }

    int IEncodableSequence.AccessAttribute(AttributeVisitor visitor, int attributeId) {
        switch (attributeId) {
        case ATTRIBUTE_ID_AFNNODES:
            visitor.visitAttribute<AFNNode>(
                        this.d_afnNodes,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AFNNODES]);
            break;
        default:
            throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
        }
        return 0;
    }

    int IEncodableSequence.AccessAttributes(AttributeVisitor visitor) {
        visitor.visitAttribute<AFNNode>(
                    this.d_afnNodes,
                    ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AFNNODES]);
        return 0;
    }

    int IEncodableSequence.ManipulateAttribute(AttributeManipulator manipulator,
                                   int                  attributeId) {
        switch (attributeId) {
        case ATTRIBUTE_ID_AFNNODES:
            // The manipulator's result is not assigned back, so any change has to happen inside
            // the passed list; a list set to null through SetAfnNodes reaches the manipulator as
            // null.
            manipulator.manipulateAttribute<AFNNode>(
                                this.d_afnNodes,
                                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AFNNODES]);
            break;
        default:
            throw new ArgumentOutOfRangeException("Unknown attributeId:" + attributeId);
        }
        return 0;
    }

    int IEncodableSequence.ManipulateAttributes(AttributeManipulator manipulator) {
        manipulator.manipulateAttribute<AFNNode>(
                            this.d_afnNodes,
                            ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_AFNNODES]);
        return 0;
    }

    public override String ToString() {
        StringBuilder builder = new StringBuilder();
        builder.Append("AFNSResponse = {");
        // String.Join calls ToString on each AFNNode, so two nodes give afnNodes: [AFNNode =
        // {...}, AFNNode = {...}]; a null list prints as afnNodes: [].
        String afnNodesAsString = (this.d_afnNodes != null ? String.Join(", ", this.d_afnNodes) : String.Empty);
        builder.Append("afnNodes: [" + afnNodesAsString + "]");
        builder.Append("}");
        return builder.ToString();
    }

    
    // PRIVATE METHODS

    private void Init() {
        // Reset swaps in a new empty list instead of clearing the old one, so a list obtained
        // earlier from afnNodes() keeps its contents.
        this.d_afnNodes = new List<AFNNode>();
    }

    // PRIVATE DATA MEMBERS
    private List<AFNNode> d_afnNodes;
}

} 
