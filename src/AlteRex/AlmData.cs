/*
 * Decodes an alarm from the bytes after the 32-byte header: code, data and type as 32-bit integers
 * at 32, 36 and 40, a 16-byte time text and a 32-byte name.
 */
using System;

namespace AlteRex
{
	/// <summary>
	/// 警報資料
	/// </summary>
	public struct AlmData
	{
		public int Code;
		public int Data;
		public int Type;
		public DateTime Time;
		public string Name;

		public static AlmData Decode(byte[] answer)
		{
			// An answer without the full 60-byte data part gives an all-default alarm instead of
			// throwing.
			if (answer == null || answer.Length < 32 + 60) return default(AlmData);
			return new AlmData
			{
				Code = BitConverter.ToInt32(answer, 32),
				Data = BitConverter.ToInt32(answer, 36),
				Type = BitConverter.ToInt32(answer, 40),
				Time = AlteRex.StartTime2DateTime(AlteRex.Byte2String(answer, 44, 16)),
				Name = AlteRex.Byte2String(answer, 60, 32),
			};
		}
	}
}
