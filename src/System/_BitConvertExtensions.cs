using System.Linq;

namespace System
{
	internal static class _BitConvertExtensions
	{
		/// <summary>
		/// The raw bytes of an unmanaged struct, in the host byte order.
		/// </summary>
		public unsafe static byte[] StructToByte<T>(T data) where T : unmanaged
		{
			var ret = new byte[sizeof(T)];
			fixed (byte* p = ret)
			{
				*(T*)p = data;
			}
			return ret;
		}

		/// <summary>
		/// The struct held at data[start]; default when data is too short for it.
		/// </summary>
		public unsafe static T ByteToStruct<T>(byte[] data, int start) where T : unmanaged
		{
			if (data == null || data.Length < start + sizeof(T)) return default(T);
			fixed (byte* p = &data[start])
			{
				return *(T*)p;
			}
		}

		/// <summary>
		/// Each byte in format, joined by separator.
		/// </summary>
		public static string ToHexString(this byte[] data, int start, int length, string separator, string format)
		{
			return string.Join(separator, data.Skip(start).Take(length).Select(b => b.ToString(format)));
		}
	}
}
