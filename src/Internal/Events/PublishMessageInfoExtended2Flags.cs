/*
 * Computes an integer header flag word from a recap subtype and an init-paint type once, at
 * construction, and keeps the inputs alongside it.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;

namespace Talrotrolp.Bravelor.Internal.Events {
    internal class PublishMessageInfoExtended2Flags {
        private const int EXTEND_FLAG = 0x10;
        private const int TICK_INFO_MASK = 0xE0;

        /// <summary>
        /// Default form with no extra flags, so Extended2Flags is just 0x10.
        /// </summary>
        public PublishMessageInfoExtended2Flags()
            : this(false, RecapSubType.RecapTypeNotSet, InitPaintType.NotInitPaint) {
        }

        public PublishMessageInfoExtended2Flags(RecapSubType recapType,
            InitPaintType initPaintType)
            : this(true, recapType, initPaintType) {
        }

        private PublishMessageInfoExtended2Flags(bool hasExtraFlags, RecapSubType recapType,
            InitPaintType initPaintType) {
            HasExtraFlags = hasExtraFlags;
            RecapSubType = recapType;
            InitPaintType = initPaintType;
            Extended2Flags = CalculateExtended2Flags(HasExtraFlags, RecapSubType, InitPaintType);
        }

        /// <summary>
        /// EXTEND_FLAG is always set. With extra flags, TICK_INFO_MASK and the bits that each enum
        /// maps to are ORed in. For example, the default constructor gives 0x10 = 16. The public
        /// two-argument constructor gives at least 0x10 | 0xE0 = 0xF0 plus the enum bits.
        /// </summary>
        private static int CalculateExtended2Flags(bool setExtraFlags, RecapSubType recapType,
            InitPaintType initPaintType) {
            var extended2Flags = EXTEND_FLAG;
            if (setExtraFlags) {
                extended2Flags |= TICK_INFO_MASK | recapType.ToExtended2Flag() | initPaintType.ToExtended2Flag();
            }

            return extended2Flags;
        }

        public bool HasExtraFlags { get; }
        public int Extended2Flags { get; }
        public RecapSubType RecapSubType { get; }
        public InitPaintType InitPaintType { get; }
    }
}
