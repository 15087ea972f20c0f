namespace AcroPdfEventBridge
{
	/// <summary>
	/// Logs who runs the program and on what, then runs the print command and hands back its
	/// result code.
	/// </summary>
	class AppRunner
	{
		public int Start()
		{
			SystemInfo.GetUserName();
			SystemInfo.WriteSystemInfo(LogLevel.Verbose);
			return new AdobePrintCommand().Execute();
		}
	}
}
