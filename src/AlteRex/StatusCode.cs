namespace AlteRex
{
	/// <summary>
	/// 應答狀態; Timeout is set on this side when no answer came, the controller never sends it.
	/// </summary>
	public enum StatusCode : byte
	{
		Success = 0x00,
		Timeout = 0xFF,
	}
}
