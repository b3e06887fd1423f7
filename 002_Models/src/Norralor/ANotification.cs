using System;

namespace Norralor
{
	// A notification sent to this device, as listed by the notification service
	public class ANotification
	{
		public long DeviceSendLogId { get; set; }
		public int BusinessLocationID { get; set; }
		public DateTime DateSent { get; set; }
		public DateTime? DateAcknowledged { get; set; }
		public string MessageURL { get; set; }
		public string MessageText { get; set; }
		public string MessageData { get; set; }
	}
}
