/*
 * Two status words copied from the eight bytes after the header; RuleTests expects a data part of
 * six or ten bytes to give the default.
 */
using static System._BitConvertExtensions;

namespace AlteRex
{
	/// <summary>
	/// 機器人狀態
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
	public struct StatusData
	{
		public int Data1;
		public int Data2;

		public static StatusData Decode(byte[] answer) => ByteToStruct<StatusData>(answer, 32);
	}
}
