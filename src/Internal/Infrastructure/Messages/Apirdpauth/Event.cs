/*
 * Wraps exactly one of two payloads, an AuthorizationRevocation or an AuthorizationUpdate, as an
 * IEncodableChoice. selectionId records which branch is active and stays at -1 until
 * MakeRevocation or MakeUpdate runs, either called directly or through makeSelection. Each of
 * those resets the object and creates the chosen payload. The codec then reads or writes only that
 * branch through accessSelection and manipulateSelection, and both throw while no branch is
 * selected.
 */
using System.Text;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apirdpauth
{
    internal sealed class Event : IEncodableChoice
    {
        public Event()
        {
            Init();
        }
        public const int NUM_SELECTIONS = 2;

        /// <summary>
        /// Marks an instance with no branch chosen; Init sets it, and IsRevocation and IsUpdate
        /// both return false while it holds.
        /// </summary>
        private const int SELECTION_ID_UNDEFINED = -1;
        private const int SELECTION_ID_REVOCATION = 0;
        private const int SELECTION_ID_UPDATE = 1;

        private const int SELECTION_INDEX_REVOCATION = 0;
        private const int SELECTION_INDEX_UPDATE = 1;

        /// <summary>
        /// Holds the active branch ID; only Init and the two Make methods assign it.
        /// </summary>
        private int selectionId;

        public AuthorizationRevocation revocation
        {
            get;
            set;
        }

        public AuthorizationUpdate update
        {
            get;
            set;
        }

        /// <summary>
        /// Get a human-readable description of this object.
        /// </summary>
        public override string ToString()
        {
            // Prints both branches. The unselected one is null and string.Format renders it as
            // empty, so a revocation instance ends with "update: }".
            StringBuilder builder = new StringBuilder();
            builder.Append("Event = {");
            builder.Append(string.Format("revocation: {0}, ", revocation));
            builder.Append(string.Format("update: {0}", update));
            builder.Append("}");
            return builder.ToString();
        }

        /// <summary>
        /// Clears the choice back to undefined and drops both payload references.
        /// </summary>
        private void Init()
        {
            selectionId = SELECTION_ID_UNDEFINED;
            revocation = null;
            update = null;
        }

        /// <summary>
        /// The selections of this Choice.
        /// </summary>
        public static readonly AttributeInfo[] SELECTION_INFO_ARRAY = {
			new AttributeInfo(SELECTION_ID_REVOCATION,
			                          0,
			                          "revocation",
			                          false),
			new AttributeInfo(SELECTION_ID_UPDATE,
			                          0,
			                          "update",
			                          false),
		};

        object IEncodable.CreateNewInstance()
        {
            return new Event();
        }

        void IEncodable.Reset()
        {
            Init();
        }

        /// <summary>
        /// Returns metadata for IDs 0 and 1 only, whichever branch is currently selected.
        /// </summary>
        AttributeInfo IEncodableChoice.lookupSelectionInfo(int selectionId)
        {
            switch (selectionId)
            {
                case SELECTION_ID_REVOCATION:
                    {
                        return SELECTION_INFO_ARRAY[SELECTION_INDEX_REVOCATION];
                    }
                case SELECTION_ID_UPDATE:
                    {
                        return SELECTION_INFO_ARRAY[SELECTION_INDEX_UPDATE];
                    }
                default:
                    throw new System.ArgumentOutOfRangeException("Unknown selectionId:" + selectionId);
            }
        }

        int IEncodableChoice.selectionId()
        {
            return this.selectionId;
        }

        /// <summary>
        /// Dispatches to the matching Make method and ignores the payload it returns, so callers
        /// reach the new object through its property. An unknown ID throws before anything is
        /// reset.
        /// </summary>
        int IEncodableChoice.makeSelection(int selectionId)
        {
            switch (selectionId)
            {
                case SELECTION_ID_REVOCATION:
                    {
                        MakeRevocation();
                        break;
                    }
                case SELECTION_ID_UPDATE:
                    {
                        MakeUpdate();
                        break;
                    }
                default:
                    throw new System.ArgumentOutOfRangeException("Unknown selectionId:" + selectionId);
            }
            return 0;
        }

        /// <summary>
        /// Reset runs first, so any existing update is set to null. After MakeUpdate followed by
        /// MakeRevocation, only revocation is non-null and selectionId is 0.
        /// </summary>
        public AuthorizationRevocation MakeRevocation()
        {
            ((IEncodable)this).Reset();

            selectionId = SELECTION_ID_REVOCATION;
            revocation = new AuthorizationRevocation();

            return revocation;
        }

        public bool IsRevocation()
        {
            return selectionId == SELECTION_ID_REVOCATION;
        }

        /// <summary>
        /// Mirrors MakeRevocation: it clears any revocation, selects ID 1 and returns the new empty
        /// AuthorizationUpdate.
        /// </summary>
        public AuthorizationUpdate MakeUpdate()
        {
            ((IEncodable)this).Reset();

            selectionId = SELECTION_ID_UPDATE;
            update = new AuthorizationUpdate();

            return update;
        }

        public bool IsUpdate()
        {
            return selectionId == SELECTION_ID_UPDATE;
        }

        /// <summary>
        /// Visits only the active payload; while selectionId is still -1 it throws
        /// InvalidOperationException.
        /// </summary>
        int IEncodableChoice.accessSelection(AttributeVisitor visitor)
        {
            switch (selectionId)
            {
                case SELECTION_ID_REVOCATION:
                    {
                        visitor.visitAttribute(revocation,
                            SELECTION_INFO_ARRAY[SELECTION_INDEX_REVOCATION]);
                        break;
                    }
                case SELECTION_ID_UPDATE:
                    {
                        visitor.visitAttribute(update,
                            SELECTION_INFO_ARRAY[SELECTION_INDEX_UPDATE]);
                        break;
                    }
                default:
                    throw new System.InvalidOperationException("This object has an Undefined selection ID.");
            }
            return 0;
        }

        /// <summary>
        /// The manipulator's return value is not stored, so the payload reference stays the
        /// instance created by the Make method and only changes made inside that instance persist.
        /// </summary>
        int IEncodableChoice.manipulateSelection(AttributeManipulator manipulator)
        {
            switch (selectionId)
            {
                case SELECTION_ID_REVOCATION:
                    {
                        manipulator.manipulateAttribute(revocation,
                            SELECTION_INFO_ARRAY[SELECTION_INDEX_REVOCATION]);
                        break;
                    }
                case SELECTION_ID_UPDATE:
                    {
                        manipulator.manipulateAttribute(update,
                            SELECTION_INFO_ARRAY[SELECTION_INDEX_UPDATE]);
                        break;
                    }
                default:
                    throw new System.InvalidOperationException("This object has an Undefined selection ID.");
            }
            return 0;
        }

    }
}
