// Stand-in for Android.OS (no Android device here): a plain Bundle, the device's version and storage, process calls.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;

namespace Android.OS
{
	/// <summary>Values by key, with typed getters that give the type's default when a key is absent.</summary>
	public class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

		public Bundle()
		{
		}

		public Bundle(Bundle other)
		{
			foreach (KeyValuePair<string, object> pair in other.m_values)
				m_values[pair.Key] = pair.Value;
		}

		public ICollection<string> KeySet()
		{
			return m_values.Keys;
		}

		public object Get(string key)
		{
			object value;
			return m_values.TryGetValue(key, out value) ? value : null;
		}

		public void Put(string key, object value)
		{
			m_values[key] = value;
		}

		public void Remove(string key)
		{
			m_values.Remove(key);
		}

		public string GetString(string key)
		{
			return Get(key) as string;
		}

		public int GetInt(string key)
		{
			object value = Get(key);
			return value is int ? (int)value : 0;
		}
	}

	public class PersistableBundle : Java.Lang.Object
	{
	}

	public enum BuildVersionCodes
	{
		Kitkat = 19,
		LollipopMr1 = 22,
	}

	/// <summary>The stand-in device reports Android 5.1 (API 22).</summary>
	public static class Build
	{
		public static class VERSION
		{
			public static BuildVersionCodes SdkInt
			{
				get { return BuildVersionCodes.LollipopMr1; }
			}

			public static string Sdk
			{
				get { return ((int)SdkInt).ToString(); }
			}

			public static string Release
			{
				get { return "5.1"; }
			}
		}
	}

	public class Message : Java.Lang.Object
	{
		public int What { get; set; }
	}

	/// <summary>Posts messages to the UI thread's message loop (the host's).</summary>
	public class Handler : Java.Lang.Object
	{
		public interface ICallback
		{
			bool HandleMessage(Message msg);
		}

		readonly ICallback m_callback;

		public Handler(ICallback callback)
		{
			m_callback = callback;
		}

		public bool SendEmptyMessage(int what)
		{
			return SendEmptyMessageDelayed(what, 0);
		}

		public bool SendEmptyMessageDelayed(int what, long delayMillis)
		{
			Host.Post(() => m_callback.HandleMessage(new Message { What = what }), delayMillis, this, what);
			return true;
		}

		public void RemoveMessages(int what)
		{
			Host.RemoveMessages(this, what);
		}
	}

	public enum WakeLockFlags
	{
		Partial = 1,
	}

	public class PowerManager : Java.Lang.Object
	{
		internal PowerManager()
		{
		}

		public static PowerManager FromContext(Context context)
		{
			return (PowerManager)context.GetSystemService(Context.PowerService);
		}

		public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag)
		{
			return new WakeLock(levelAndFlags, tag);
		}

		public class WakeLock : Java.Lang.Object
		{
			internal WakeLock(WakeLockFlags flags, string tag)
			{
				Flags = flags;
				Tag = tag;
			}

			public WakeLockFlags Flags { get; private set; }
			public string Tag { get; private set; }
			public bool IsHeld { get; private set; }

			public void Acquire()
			{
				IsHeld = true;
			}

			public void Release()
			{
				IsHeld = false;
			}
		}
	}

	public static class Process
	{
		public static int MyPid()
		{
			return System.Environment.ProcessId;
		}

		/// <summary>Ends the app (its only process): the host stops running it and reports it killed.</summary>
		public static void KillProcess(int pid)
		{
			Host.Kill();
		}
	}

	/// <summary>External storage is the folder "sdcard" in the device's data folder, always mounted.</summary>
	public static class Environment
	{
		public const string MediaMounted = "mounted";

		public static string ExternalStorageState
		{
			get { return MediaMounted; }
		}

		public static Java.IO.File ExternalStorageDirectory
		{
			get { return new Java.IO.File(Path.Combine(Context.DeviceDataPath, "sdcard")); }
		}
	}
}
