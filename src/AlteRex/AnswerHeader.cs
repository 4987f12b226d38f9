/*
 * Maps the fixed-size answer header of the service's binary messages onto a byte-packed struct, so
 * raw bytes can be read straight into it and written straight out of it. Deserialize reads a
 * header from received bytes, and Timeout builds a header for a request that got no reply.
 * ToString gives indented JSON, in which the attributed string properties replace the ignored raw
 * fields with hex text.
 */
using Newtonsoft.Json;


namespace AlteRex
{
	/// <summary>
	/// サービスの応答ヘッダデータ構造;
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
	public struct AnswerHeader
	{
		[JsonIgnore]
		public byte ident1; //	byte	‘E’(0x45)
		[JsonIgnore]
		public byte ident2; //	byte	‘S’(0x53)
		[JsonIgnore]
		public byte ident3; //	byte	‘M’(0x4D)
		[JsonIgnore]
		public byte ident4; //	byte	0

		public short HeaderSize;    //	short	本ヘッダ＋ボディ部の合計サイズを設定します
		public short DataSize;      //	short	本ヘッダの次からボディ部末尾までを指します
		public byte reserved1;

		// 以下コピー
		public byte kubun;  //	byte	DataKubun：データ区分
		public byte ACK;    //	byte	1 = ACKあり 0 = ACKなし
		public byte req_id; //	byte	

		public uint BlockNo;    //	uint	送受信順序検査用シリアル番号(ビッグエンディアン)
		public long reserved2;
		[JsonIgnore]
		public byte Service;        //	byte	Service：サービス番号。Requestの値が返ります
		[JsonIgnore]
		public StatusCode Status;   //	byte	Status：標準上位／下位ステータスを設定
		public byte AddedStatus;		//	byte	Added Status：詳細ステータスを設定
		public byte reserved3;
		[JsonIgnore]
		public ErrorCode ErrorCode;    //	ushort	Error Code：エラーコードを設定
		[JsonIgnore]
		public ErrorCode reserved4;

		/// <summary>
		/// Returns an all-default header when data is null or shorter than the struct; otherwise
		/// copies the leading bytes as they are, with no byte-order swap of BlockNo or other
		/// fields.
		/// </summary>
		public unsafe static AnswerHeader Deserialize(byte[] data)
		{
			if (null == data) return default(AnswerHeader);
			if (data.Length < sizeof(AnswerHeader)) return default(AnswerHeader);
			fixed (byte* p = &data[0])
			{
				var ret = (AnswerHeader*)p;
				return *ret;
			}
		}

		/// <summary>
		/// Echoes the request's identifying and ordering fields so the caller can match this reply
		/// to its request, then marks Status as Timeout.
		/// </summary>
		public unsafe static byte[] Timeout(byte[] request)
		{
			var ret = new byte[sizeof(AnswerHeader)];
			fixed (byte* rp = &request[0])
			fixed (byte* ap = &ret[0])
			{
				var rh = (RequestHeader*)rp;
				var ah = (AnswerHeader*)ap;
				ah->ident1 = rh->ident1;
				ah->ident2 = rh->ident2;
				ah->ident3 = rh->ident3;
				ah->ident4 = rh->ident4;
				// A timeout answer has no body, so the total size equals the header size.
				ah->HeaderSize = (short)ret.Length;
				ah->DataSize = 0;
				ah->reserved1 = rh->reserved1;

				ah->kubun = rh->kubun;
				ah->ACK = rh->ACK;
				ah->req_id = rh->req_id;

				ah->BlockNo = rh->BlockNo;
				ah->reserved2 = rh->reserved2;
				ah->Service = 0;
				ah->Status = StatusCode.Timeout;
				ah->AddedStatus = 0;
				ah->reserved3 = 0;
				ah->ErrorCode = 0;
				ah->reserved4 = 0;

			}

			return ret;
		}

		public override string ToString()
		{
			return JsonConvert.SerializeObject(this, Formatting.Indented);
		}

		public string Identifier { get { return string.Format("{0}{1}{2}{3}", (char)ident1, (char)ident2, (char)ident3, (char)ident4); } }

		/// <summary>
		/// For example, a Service of 5 is shown as "0x05".
		/// </summary>
		[JsonProperty("Service")]
		public string _Service { get { return string.Format("0x{0:X2}", Service); } }

		[JsonProperty("Status")]
		public string _Status { get { return string.Format("0x{0:X2}, {1}", (byte)Status, Status); } }

		/// <summary>
		/// Shows the code as four hex digits followed by the text that ErrorCodes.GetValue returns
		/// for it.
		/// </summary>
		[JsonProperty("ErrorCode")]
		public string _ErrorCode { get { return string.Format("0x{0:X4}, {1}", (ushort)ErrorCode, AlteRex.ErrorCodes.GetValue(ErrorCode)); } }

		[JsonProperty("reserved4")]
		public string _reserved4 { get { return reserved4.ToString(); } }
	}

}
