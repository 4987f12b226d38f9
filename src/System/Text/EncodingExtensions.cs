using System.Text;

namespace System.Text
{
	/// <summary>
	/// NetStandard2.0では標準で使えないエンコーディング(Shift-JIS, cp850等)を、
	/// CodePages パッケージ経由で取得するための拡張メソッド。
	/// </summary>
	internal static class EncodingExtensions
	{
		// スレッドセーフな初期化のためのロック用オブジェクト
		private static readonly object _sync = new object();

		/// <summary>
		/// 既存のEncodingクラスのインスタンスメソッドとして呼び出せる。
		/// 例: Encoding.UTF8.GetEncoding("shift_jis")
		/// 失敗（見つからない等）時は null を返す。
		/// </summary>
		public static Encoding GetEncoding(this Encoding encoding, string name)
		{
			// 1. まず標準メソッドを試行（標準でサポートされているUTF-8など用）
			try
			{
				// The parameter is never read; any Encoding instance only serves as a handle for
				// this lookup.
				return Encoding.GetEncoding(name);
			}
			catch
			{
				// 無視して次へ
			}

			// 2. フォールバック処理 (CodePages パッケージ使用)
			try
			{
				// Registration is repeated on every fallback call; the lock keeps concurrent
				// callers from registering at once.
				lock (_sync)
				{
					Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
				}

				return Encoding.GetEncoding(name);
			}
			catch
			{
				// 拡張エンコーディングの取得に失敗
			}

			// Both attempts failed, so callers must handle null rather than an exception.
			return null;
		}
	}
}
