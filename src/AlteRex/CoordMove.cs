/*
 * Cartesian move request of 26 packed 32-bit integers (104 bytes), sent in declaration order. The
 * motion test expects the stored bytes to read back as 1 to 26, so reordering or adding fields
 * changes what the controller receives.
 */
namespace AlteRex
{
	/// <summary>
	/// 直角座標移動數據
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
	public struct CoordMove
	{
		public int RobotNo;
		public int StationNo;
		public int SpeedType;
		public int Speed;
		public int Coordinate;
		public int X;
		public int Y;
		public int Z;
		public int Rx;
		public int Ry;
		public int Rz;
		public int Reserve1;
		public int Reserve2;
		public int Type;
		public int ExType;
		public int ToolNo;
		public int UserNo;
		public int BaseAxis1;
		public int BaseAxis2;
		public int BaseAxis3;
		public int StationAxis1;
		public int StationAxis2;
		public int StationAxis3;
		public int StationAxis4;
		public int StationAxis5;
		public int StationAxis6;
	}
}
