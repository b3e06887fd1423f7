/*
 * Declares the logging contract: messages at four levels with extra arguments, plus status text
 * with per-step and overall percentages.
 */
namespace Cymetra.And.Packaging
{
	public interface ILogger
	{
		void Log(MessageLevel level, string message, params object[] args);

		void UpdateStatus(string text);

		void UpdateStatus(string text, int percentComplete, int percentCompleteOverall);
	}

	public enum MessageLevel
	{
		Info = 0,
		Warning = 1,
		Debug = 2,
		Error = 3
	}
}
