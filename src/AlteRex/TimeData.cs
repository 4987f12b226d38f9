/*
 * Decodes a start time from the 16-byte text at offset 32 and an elapsed span from the 12-byte
 * text at 48; the text 000123:45'06 gives 123 hours, 45 minutes and 6 seconds.
 */
using System;

namespace AlteRex
{
	/// <summary>
	/// 管理時間
	/// </summary>
	public struct TimeData
	{
		public DateTime StartTime;
		public TimeSpan ElapseTime;

		public static TimeData Decode(byte[] answer)
		{
			if (answer == null || answer.Length < 32 + 28) return default(TimeData);
			return new TimeData
			{
				StartTime = AlteRex.StartTime2DateTime(AlteRex.Byte2String(answer, 32, 16)),
				ElapseTime = AlteRex.SpanTime2TimeSpan(AlteRex.Byte2String(answer, 48, 12)),
			};
		}
	}
}
