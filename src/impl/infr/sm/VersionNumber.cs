/*
 * Stores a four-part version number as unsigned 16-bit fields. The fields are set through
 * write-only properties or a constructor and read back through the major(), minor(), patch() and
 * build() methods.
 */
using System;
using Talrotrolp.Bravelor.impl.infr.io;

namespace Talrotrolp.Bravelor.impl.infr.sm
{
    internal sealed class VersionNumber
    {
	    private ushort d_major;
	    private ushort d_minor;
	    private ushort d_patch;
	    private ushort d_build;

        public short Major
        {
            set
            {
                // Convert.ToUInt16 throws OverflowException for a negative short, so the setters
                // accept only 0 to 32767.
                d_major = Convert.ToUInt16(value);
            }
        }

        public short Minor
        {
            set
            {
                d_minor = Convert.ToUInt16(value);
            }
        }

        public short Patch
        {
            set
            {
                d_patch = Convert.ToUInt16(value);
            }
        }

        public short Build
        {
            set
            {
                d_build = Convert.ToUInt16(value);
            }
        }

		public VersionNumber()
		{
			d_major = d_minor = d_patch = d_build = 0;
		}

		public VersionNumber(int major, int minor, int patch, int build)
		{
			// Each part must lie between 0 and 65535; anything outside, such as 70000 or -1,
			// throws OverflowException.
			d_major = Convert.ToUInt16(major);
            d_minor = Convert.ToUInt16(minor);
            d_patch = Convert.ToUInt16(patch);
            d_build = Convert.ToUInt16(build);
		}

		public ushort major() { return (ushort) d_major; }
		public ushort minor() { return (ushort) d_minor; }
		public ushort patch() { return (ushort) d_patch; }
		public ushort build() { return (ushort) d_build; }
    };
}
