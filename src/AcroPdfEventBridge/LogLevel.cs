namespace AcroPdfEventBridge
{
	/// <summary>
	/// Levels in rising order; Verbose lines are written at debug level.
	/// </summary>
	internal enum LogLevel
	{
		Debug,
		Verbose = Debug,
		Info,
		Warn,
		Error,
	}
}
