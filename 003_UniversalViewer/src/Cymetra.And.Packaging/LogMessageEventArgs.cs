/*
 * Carries the text of one log line, set once when constructed, to LogMessage handlers.
 */
using System;

namespace Cymetra.And.Packaging
{
	public class LogMessageEventArgs : EventArgs
	{
		public LogMessageEventArgs(string messageText)
		{
			MessageText = messageText;
		}

		public string MessageText { get; private set; }
	}
}
