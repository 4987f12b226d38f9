/*
 * Pulse move request of 22 packed integers (88 bytes) in declaration order. It is like CoordMove
 * but has eight axis pulses in place of the Cartesian values and frame fields, so the tests expect
 * 1 to 22.
 */
namespace AlteRex
{
	/// <summary>
	/// 脈衝移動數據
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
	public struct PulseMove
	{
		public int RobotNo;
		public int StationNo;
		public int SpeedType;
		public int Speed;
		public int Axis1;
		public int Axis2;
		public int Axis3;
		public int Axis4;
		public int Axis5;
		public int Axis6;
		public int Axis7;
		public int Axis8;
		public int ToolNo;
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
