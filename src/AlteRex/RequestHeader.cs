using Newtonsoft.Json;


namespace AlteRex
{
	/// <summary>
	/// 請求ヘッダデータ構造;
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
	public struct RequestHeader
	{
		public byte ident1; //	byte	‘E’(0x45)
		public byte ident2; //	byte	‘S’(0x53)
		public byte ident3; //	byte	‘M’(0x4D)
		public byte ident4; //	byte	0

		public short HeaderSize;    //	short	本ヘッダ＋ボディ部の合計サイズ
		public short DataSize;      //	short	ボディ部のサイズ
		public byte reserved1;

		public byte kubun;  //	byte	1 = ロボット制御 2 = ファイル制御
		public byte ACK;    //	byte	1 = ACKあり 0 = 要求
		public byte req_id; //	byte

		public uint BlockNo;    //	uint	ファイルのブロック番号, 最終ブロックは 0x80000000 付き
		public long reserved2;

		public CommandCode CommandNo;   //	ushort	ファイル制御では 0
		public ushort Instance;
		public byte Attribute;
		public byte Service;        //	byte	ファイル制御では処理区分
		public ushort padding;

		/// <summary>
		/// A robot command of 32 + size bytes; with next_id, req_id moves on before it is written.
		/// </summary>
		public static byte[] Create(int size, CommandCode command_no, int instance, byte attribute, byte service, ref byte req_id, bool next_id)
		{
			if (next_id) { req_id++; }
			return Create(32 + size, (short)size, 1, 0, 0, req_id, command_no, (ushort)instance, attribute, service);
		}

		/// <summary>
		/// The 32-byte header of a file command; the caller appends its body of size bytes.
		/// </summary>
		public static byte[] Create(short size, byte ack, uint block_no, byte process, byte req_id)
		{
			return Create(32, size, 2, ack, block_no, req_id, 0, 0, 0, process);
		}

		private unsafe static byte[] Create(int length, short size, byte kubun, byte ack, uint block_no, byte req_id, CommandCode command_no, ushort instance, byte attribute, byte service)
		{
			var ret = new byte[length];
			fixed (byte* p = &ret[0])
			{
				var rh = (RequestHeader*)p;
				rh->ident1 = (byte)'E';
				rh->ident2 = (byte)'S';
				rh->ident3 = (byte)'M';
				rh->HeaderSize = (short)(sizeof(RequestHeader) + size);
				rh->DataSize = size;
				rh->kubun = kubun;
				rh->ACK = ack;
				rh->req_id = req_id;
				rh->BlockNo = block_no;
				rh->CommandNo = command_no;
				rh->Instance = instance;
				rh->Attribute = attribute;
				rh->Service = service;
			}
			return ret;
		}

		public override string ToString()
		{
			return JsonConvert.SerializeObject(this, Formatting.Indented);
		}
	}

}
