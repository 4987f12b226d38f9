namespace AlteRex
{
	/// <summary>
	/// 錯誤代碼; the texts stand in AlteRex.ErrorCodes.
	/// </summary>
	public enum ErrorCode : ushort
	{
	}
}
