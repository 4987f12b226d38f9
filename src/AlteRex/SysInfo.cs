/*
 * Splits the 48-byte data part into a 24-byte software version, a 16-byte model and an 8-byte
 * parameter version; a shorter answer leaves all three null.
 */
namespace AlteRex
{
	/// <summary>
	/// 系統資訊
	/// </summary>
	public struct SysInfo
	{
		public string SoftwareVersion;
		public string Model;
		public string ParameterVersion;

		public static SysInfo Decode(byte[] answer)
		{
			if (answer == null || answer.Length < 32 + 48) return default(SysInfo);
			return new SysInfo
			{
				SoftwareVersion = AlteRex.Byte2String(answer, 32, 24),
				Model = AlteRex.Byte2String(answer, 56, 16),
				ParameterVersion = AlteRex.Byte2String(answer, 72, 8),
			};
		}
	}
}
