/*
 * Eight per-axis integers, packed with no padding so ByteToStruct can fill them in declaration
 * order from the bytes after the 32-byte header.
 */
using static System._BitConvertExtensions;

namespace AlteRex
{
	/// <summary>
	/// 各軸數據(偏差, 扭矩)
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
	public struct CoordData
	{
		public int Axis1;
		public int Axis2;
		public int Axis3;
		public int Axis4;
		public int Axis5;
		public int Axis6;
		public int Axis7;
		public int Axis8;

		public static CoordData Decode(byte[] answer) => ByteToStruct<CoordData>(answer, 32);
	}
}
