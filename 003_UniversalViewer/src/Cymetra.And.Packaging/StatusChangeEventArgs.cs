using System;

namespace Cymetra.And.Packaging
{
	public class StatusChangeEventArgs : EventArgs
	{
		public StatusChangeEventArgs(string status, int percentComplete, int overallPercentComplete)
		{
			Status = status;
			PercentComplete = percentComplete;
			OverallPercentComplete = overallPercentComplete;
		}

		public string Status { get; private set; }

		/// <summary>Percent of the current stage, -1 when unknown.</summary>
		public int PercentComplete { get; set; }

		/// <summary>Percent of the whole action, -1 when unknown.</summary>
		public int OverallPercentComplete { get; set; }
	}
}
