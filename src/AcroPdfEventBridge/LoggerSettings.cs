/*
 * Property bag for the logger's options: the initializers are the values that stand until
 * something sets them, and the bool switches start false.
 */
namespace AcroPdfEventBridge
{
	/// <summary>
	/// The [validLog] settings of execute.exe.config, with their defaults.
	/// </summary>
	internal class LoggerSettings
	{
		public bool Valid { get; set; }
		public LogLevel Level { get; set; } = LogLevel.Info;
		public int RotateNo { get; set; } = 5;
		public int SizeMByte { get; set; } = 10;
		public string LogFolder { get; set; } = "";
		public string CustomizeFolderName { get; set; } = "";
		public string EncryptKeyPath { get; set; } = "";
		public bool ConsoleOut { get; set; }
		public bool OutputThreadInfo { get; set; }
		public bool PlainOutput { get; set; }
		public bool KeyAvailable { get; set; }
		public string IncludeMachineNames { get; set; }
		public string ExcludeMachineNames { get; set; }

		public bool VerboseLogging
		{
			// Verbose has Debug's value in LogLevel, so a level of Verbose also makes this true.
			get { return Level == LogLevel.Debug; }
		}
	}
}
