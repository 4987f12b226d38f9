/*
 * Decodes an alarm with sub-code detail by reusing AlmData.Decode for the first 60 data bytes,
 * then reading three more texts at offsets 92, 108 and 204.
 */
using System;

namespace AlteRex
{
	/// <summary>
	/// 警報資料及其詳細訊息
	/// </summary>
	public struct AlmSubData
	{
		public int Code;
		public int Data;
		public int Type;
		public DateTime Time;
		public string Name;
		public string SubCodeInfo;
		public string SubCodeData;
		public string SubCodeReverse;

		public static AlmSubData Decode(byte[] answer)
		{
			// The full 268-byte data part is required; a shorter answer gives all defaults even
			// when the leading alarm fields would fit.
			if (answer == null || answer.Length < 32 + 268) return default(AlmSubData);
			var alarm = AlmData.Decode(answer);
			return new AlmSubData
			{
				Code = alarm.Code,
				Data = alarm.Data,
				Type = alarm.Type,
				Time = alarm.Time,
				Name = alarm.Name,
				SubCodeInfo = AlteRex.Byte2String(answer, 92, 16),
				SubCodeData = AlteRex.Byte2String(answer, 108, 96),
				SubCodeReverse = AlteRex.Byte2String(answer, 204, 96),
			};
		}
	}
}
