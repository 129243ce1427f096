namespace SingleInstanceWrapper
{
	/// <summary>
	/// Window message identifiers: the type of NativeMethods.MessageHandler's first parameter.
	/// </summary>
	public enum WM
	{
	}
}
