// Stand-in for Android.Net (no Android device here): a parsed Uri, and a device that is always on Wi-Fi.
using System;

namespace Android.Net
{
	public sealed class Uri : Java.Lang.Object
	{
		readonly string m_text;

		Uri(string text)
		{
			m_text = text;
		}

		public static Uri Parse(string uriString)
		{
			return new Uri(uriString);
		}

		public override string ToString()
		{
			return m_text;
		}

		public override bool Equals(object obj)
		{
			Uri other = obj as Uri;
			return other != null && other.m_text == m_text;
		}

		public override int GetHashCode()
		{
			return m_text == null ? 0 : m_text.GetHashCode();
		}
	}

	public enum ConnectivityType
	{
		Wifi = 1,
	}

	public sealed class NetworkInfo : Java.Lang.Object
	{
		internal NetworkInfo(bool connected)
		{
			IsConnected = connected;
		}

		public bool IsConnected { get; private set; }
	}

	/// <summary>The stand-in device is connected through Wi-Fi and has no mobile network.</summary>
	public sealed class ConnectivityManager : Java.Lang.Object
	{
		readonly NetworkInfo m_wifi = new NetworkInfo(true);

		internal ConnectivityManager()
		{
		}

		public NetworkInfo ActiveNetworkInfo
		{
			get { return m_wifi; }
		}

		public NetworkInfo GetNetworkInfo(ConnectivityType networkType)
		{
			return networkType == ConnectivityType.Wifi ? m_wifi : null;
		}
	}
}
