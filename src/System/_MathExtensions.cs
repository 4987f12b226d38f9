/*
 * Thin int Min and Max wrappers over Math, visible only inside this assembly.
 */
namespace System
{
	internal static class _MathExtensions
	{
		public static int Min(int a, int b) => Math.Min(a, b);

		public static int Max(int a, int b) => Math.Max(a, b);
	}
}
