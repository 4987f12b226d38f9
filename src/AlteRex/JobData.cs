/*
 * Decodes job execution state: a 32-byte name at offset 32, then line, step and speed override as
 * integers at 64, 68 and 72.
 */
using System;

namespace AlteRex
{
	/// <summary>
	/// JOB執行狀況
	/// </summary>
	public struct JobData
	{
		public string Name;
		public int Line;
		public int Step;
		public int SpeedOverride;

		public static JobData Decode(byte[] answer)
		{
			// Anything shorter than the 44-byte data part gives all defaults.
			if (answer == null || answer.Length < 32 + 44) return default(JobData);
			return new JobData
			{
				Name = AlteRex.Byte2String(answer, 32, 32),
				Line = BitConverter.ToInt32(answer, 64),
				Step = BitConverter.ToInt32(answer, 68),
				SpeedOverride = BitConverter.ToInt32(answer, 72),
			};
		}
	}
}
