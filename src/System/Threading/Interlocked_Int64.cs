namespace System.Threading
{
	/// <summary>
	/// A long counter that threads can read and move on at once.
	/// </summary>
	internal sealed class Interlocked_Int64
	{
		private long _value;

		public long Value => Interlocked.Read(ref _value);

		public long Increment() => Interlocked.Increment(ref _value);

		public long Add(long value) => Interlocked.Add(ref _value, value);
	}
}
