/*
 * Splits the 32-byte data part into eight 4-byte axis names, name i starting at 32 + 4i; a shorter
 * answer gives a default whose Names is null.
 */
namespace AlteRex
{
	/// <summary>
	/// 軸名稱
	/// </summary>
	public struct AxisData
	{
		public string[] Names;

		public static AxisData Decode(byte[] answer)
		{
			if (answer == null || answer.Length < 32 + 32) return default(AxisData);
			var names = new string[8];
			for (int i = 0; i < names.Length; i++)
			{
				names[i] = AlteRex.Byte2String(answer, 32 + 4 * i, 4);
			}
			return new AxisData { Names = names };
		}
	}
}
