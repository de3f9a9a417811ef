/*
 * Reinterprets a float's 32 bits as an int and back, without numeric conversion, via a struct
 * whose two fields share offset zero.
 */
using System.Runtime.InteropServices;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Io
{
	internal class BitConverter2
	{
		private BitConverter2()
		{
		}

		public static int SingleToInt32Bits(float value) {
			SingleAndInt32Union conv;
			// Zeroed so the local is fully assigned before it is read; the next line overwrites
			// it.
			conv.int32 = 0;
			conv.single = value;
			return conv.int32;
		}

		public static float Int32BitsToSingle(int value) {
			SingleAndInt32Union conv;
			conv.single = 0;
			conv.int32 = value;
			return conv.single;
		}

		[StructLayout(LayoutKind.Explicit)]
		private struct SingleAndInt32Union
		{
			[FieldOffset(0)]
			public float single;
			[FieldOffset(0)]
			public int int32;
		}
	}
}
