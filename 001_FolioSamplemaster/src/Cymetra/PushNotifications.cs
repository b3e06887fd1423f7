namespace Cymetra
{
	public static class PushNotifications
	{
		/// <summary>
		/// The push token of this device, as the messaging registration stored it in the "DeviceToken" setting.
		/// </summary>
		public static string CurrentDeviceToken
		{
			get { return Settings.GetString("DeviceToken", ""); }
		}
	}
}
