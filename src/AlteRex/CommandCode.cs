/*
 * Command numbers carried in each request header. Codes 0x70 to 0x8B act on one instance. The
 * 0x300 range holds the plural commands, which the test controller pairs with single ones
 * (IntegerMulti with IntegerVar), plus the sub-code alarm reads and the 32-byte strings. JobTests
 * shows a 32-bit integer from NumSnglW is stored under DoubleVar.
 */
namespace AlteRex
{
	/// <summary>
	/// 控制器的指令編號
	/// </summary>
	public enum CommandCode : ushort
	{
		Alarm = 0x70,
		AlarmHistory = 0x71,
		Status = 0x72,
		JobInfo = 0x73,
		AxisConfig = 0x74,
		RobotPosition = 0x75,
		PositionError = 0x76,
		Torque = 0x77,
		IO = 0x78,
		Register = 0x79,
		ByteVar = 0x7A,
		IntegerVar = 0x7B,
		DoubleVar = 0x7C,
		RealVar = 0x7D,
		String16Var = 0x7E,
		PositionVar = 0x7F,
		BasePositionVar = 0x80,
		ExternalAxisVar = 0x81,
		AlarmReset = 0x82,
		HoldServo = 0x83,
		CycleMode = 0x84,
		Display = 0x85,
		JobStart = 0x86,
		JobSelect = 0x87,
		ManagementTime = 0x88,
		SystemInfo = 0x89,
		MoveCartesian = 0x8A,
		MovePulse = 0x8B,
		IOMulti = 0x300,
		RegisterMulti = 0x301,
		ByteMulti = 0x302,
		IntegerMulti = 0x303,
		DoubleMulti = 0x304,
		RealMulti = 0x305,
		String16Multi = 0x306,
		AlarmSub = 0x30A,
		AlarmHistorySub = 0x30B,
		String32Var = 0x30C,
		String32Multi = 0x30D,
	}
}
