/*
 * A type word followed by eight axis values, 36 packed bytes read from offset 32; the tests use
 * this layout for both base and external-axis position variables.
 */
using static System._BitConvertExtensions;

namespace AlteRex
{
	/// <summary>
	/// 基座標/外部軸位置數據
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
	public struct CoordTypeData
	{
		public int Type;
		public int Axis1;
		public int Axis2;
		public int Axis3;
		public int Axis4;
		public int Axis5;
		public int Axis6;
		public int Axis7;
		public int Axis8;

		public static CoordTypeData Decode(byte[] answer) => ByteToStruct<CoordTypeData>(answer, 32);
	}
}
