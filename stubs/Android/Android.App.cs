// Stand-in for Android.App (no Android device here): activities, the application, services, dialogs, alarms and notifications that keep what was set.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
	public enum Result
	{
		Canceled = 0,
		Ok = -1,
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute
	{
		public string Icon { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
	}

	public class Application : Context
	{
		public Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
			Context = this;
		}

		/// <summary>The app's Application (the last one created: there is one per process).</summary>
		public static Context Context { get; private set; }

		public override Context ApplicationContext
		{
			get { return this; }
		}

		public virtual void OnCreate()
		{
		}
	}

	public class Activity : Context
	{
		Window m_window;

		/// <summary>The intent that started this activity.</summary>
		public virtual Intent Intent { get; set; }

		public string Title { get; set; }

		public Application Application
		{
			get { return (Application)Application.Context; }
		}

		/// <summary>The activity's window; its decor view is the content frame (id android.R.id.content).</summary>
		public virtual Window Window
		{
			get
			{
				if (m_window == null)
				{
					m_window = new Window(this);
					m_window.DecorView.Id = Android.Resource.Id.Content;
				}
				return m_window;
			}
		}

		public virtual LayoutInflater LayoutInflater
		{
			get { return (LayoutInflater)GetSystemService(LayoutInflaterService); }
		}

		/// <summary>
		/// Ignores the feature in this stub; on Android this requests the window feature, which
		/// must happen before SetContentView.
		/// </summary>
		public void RequestWindowFeature(WindowFeatures featureId)
		{
		}

		public virtual void SetContentView(int layoutResID)
		{
			SetContentView(LayoutInflater.Inflate(layoutResID, null));
		}

		public virtual void SetContentView(View view)
		{
			ViewGroup content = (ViewGroup)Window.DecorView;
			content.RemoveAllViews();
			content.AddView(view);
		}

		public virtual void AddContentView(View view, ViewGroup.LayoutParams @params)
		{
			((ViewGroup)Window.DecorView).AddView(view, @params);
		}

		public View FindViewById(int id)
		{
			return Window.DecorView.FindViewById(id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return Window.DecorView.FindViewById<T>(id);
		}

		/// <summary>What <see cref="SetResult(Result)"/> set, delivered to the caller's OnActivityResult when this finishes.</summary>
		public Result ResultCode { get; private set; }
		public Intent ResultData { get; private set; }

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnPause()
		{
		}

		protected virtual void OnStop()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		protected virtual void OnNewIntent(Intent intent)
		{
		}

		protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
		}

		public virtual void OnBackPressed()
		{
			Finish();
		}

		public virtual void OnWindowFocusChanged(bool hasFocus)
		{
		}

		public virtual void OnSaveInstanceState(Bundle outState, PersistableBundle outPersistentState)
		{
		}

		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
		}

		public virtual bool OnCreateOptionsMenu(IMenu menu)
		{
			return true;
		}

		public virtual bool OnOptionsItemSelected(IMenuItem item)
		{
			return false;
		}

		public void SetResult(Result resultCode)
		{
			ResultCode = resultCode;
			ResultData = null;
		}

		public void SetResult(Result resultCode, Intent data)
		{
			ResultCode = resultCode;
			ResultData = data;
		}

		public virtual void StartActivityForResult(Intent intent, int requestCode)
		{
			Host.StartActivity(this, intent, requestCode);
		}

		public void StartActivityForResult(Type activityType, int requestCode)
		{
			StartActivityForResult(new Intent(this, activityType), requestCode);
		}

		public virtual void Finish()
		{
			Host.Finish(this);
		}

		/// <summary>Runs the action at once on the UI thread, otherwise posts it there.</summary>
		public void RunOnUiThread(Action action)
		{
			Host.RunOnUiThread(action);
		}

		/// <summary>
		/// Reports every permission as granted in this stub; Android returns the actual grant
		/// state, which may be Denied.
		/// </summary>
		public Permission CheckSelfPermission(string permission)
		{
			return Permission.Granted;
		}

		#region Lifecycle steps, run by the host on the UI thread

		/// <summary>The activity that started this one for a result, and the request code it gave.</summary>
		internal Activity ResultTo;
		internal int RequestCode = -1;

		internal void PerformCreate()
		{
			// Always passes a null bundle in this stub; Android passes the saved state when an
			// activity is recreated after being destroyed.
			OnCreate(null);
		}

		internal void PerformStart()
		{
			OnStart();
		}

		internal void PerformResume()
		{
			OnResume();
			OnWindowFocusChanged(true);
		}

		internal void PerformPause()
		{
			OnWindowFocusChanged(false);
			OnPause();
		}

		internal void PerformStop()
		{
			OnStop();
		}

		internal void PerformDestroy()
		{
			OnDestroy();
			if (m_window != null)
			{
				m_window.DecorView.DispatchDetachedFromWindow();
			}
		}

		internal void PerformActivityResult(int requestCode, Result resultCode, Intent data)
		{
			OnActivityResult(requestCode, resultCode, data);
		}

		#endregion
	}

	public abstract class Service : Context
	{
		public Application Application
		{
			get { return (Application)Application.Context; }
		}

		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			return StartCommandResult.Sticky;
		}
	}

	/// <summary>Handles the intents it is started with one after another on a worker thread.</summary>
	public abstract class IntentService : Service
	{
		Task m_work = Task.CompletedTask;

		protected IntentService()
		{
		}

		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			lock (this)
				m_work = Host.RunInBackground(m_work, () => OnHandleIntent(intent));
			return StartCommandResult.NotSticky;
		}

		protected abstract void OnHandleIntent(Intent intent);
	}

	public enum StartCommandResult
	{
		Sticky = 1,
		NotSticky = 2,
	}

	/// <summary>
	/// Declares no flags in this stub, unlike Android's, which has Redelivery and Retry.
	/// </summary>
	[Flags]
	public enum StartCommandFlags
	{
	}

	public enum AlarmType
	{
		RtcWakeup = 0,
	}

	[Flags]
	public enum PendingIntentFlags
	{
		OneShot = 0x40000000,
		UpdateCurrent = 0x8000000,
	}

	/// <summary>An intent to start an activity or to broadcast later, kept for whoever fires it.</summary>
	public sealed class PendingIntent : Java.Lang.Object, IParcelable
	{
		public enum Kind
		{
			Activity,
			Broadcast,
		}

		PendingIntent(Kind kind, Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			PendingKind = kind;
			Context = context;
			RequestCode = requestCode;
			Intent = intent;
			Flags = flags;
		}

		public Kind PendingKind { get; private set; }
		public Context Context { get; private set; }
		public int RequestCode { get; private set; }
		public Intent Intent { get; private set; }
		public PendingIntentFlags Flags { get; private set; }

		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			return new PendingIntent(Kind.Activity, context, requestCode, intent, flags);
		}

		public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			return new PendingIntent(Kind.Broadcast, context, requestCode, intent, flags);
		}

		/// <summary>Does what it stands for: starts the activity or sends the broadcast.</summary>
		public void Send()
		{
			if (PendingKind == Kind.Activity)
				Host.StartActivity(Context, Intent, -1);
			else
				Host.SendBroadcast(Intent);
		}

		/// <summary>Whether both stand for the same operation, as Android matches them (kind, request code, intent's filterEquals).</summary>
		public bool SameAs(PendingIntent other)
		{
			return other != null && PendingKind == other.PendingKind && RequestCode == other.RequestCode && Intent.FilterEquals(other.Intent);
		}
	}

	/// <summary>Keeps the alarms set, for the host to list and fire.</summary>
	public sealed class AlarmManager : Java.Lang.Object
	{
		public sealed class Alarm
		{
			public AlarmType Type { get; internal set; }
			public long TriggerAtMillis { get; internal set; }
			public PendingIntent Operation { get; internal set; }
		}

		readonly List<Alarm> m_alarms = new List<Alarm>();

		internal AlarmManager()
		{
		}

		public IList<Alarm> Alarms
		{
			get { lock (m_alarms) return m_alarms.ToArray(); }
		}

		public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
		{
			lock (m_alarms)
			{
				m_alarms.RemoveAll(alarm => alarm.Operation.SameAs(operation));
				m_alarms.Add(new Alarm { Type = type, TriggerAtMillis = triggerAtMillis, Operation = operation });
			}
		}

		public void Cancel(PendingIntent operation)
		{
			lock (m_alarms)
				m_alarms.RemoveAll(alarm => alarm.Operation.SameAs(operation));
		}
	}

	[Flags]
	public enum NotificationFlags
	{
		AutoCancel = 16,
	}

	/// <summary>A notification: what its builder or constructor set (title and text in Extras as "android.title"/"android.text").</summary>
	public class Notification : Java.Lang.Object
	{
		public const string ExtraTitle = "android.title";
		public const string ExtraText = "android.text";

		public Notification()
		{
			Extras = new Bundle();
		}

		public Notification(int icon, string tickerText, long when) : this()
		{
			Icon = icon;
			TickerText = tickerText;
			When = when;
		}

		public int Icon { get; set; }
		public string TickerText { get; set; }
		public long When { get; set; }
		public int Number { get; set; }
		public NotificationFlags Flags { get; set; }
		public PendingIntent ContentIntent { get; set; }
		public Bundle Extras { get; private set; }

		public void SetLatestEventInfo(Context context, string contentTitle, string contentText, PendingIntent contentIntent)
		{
			Extras.Put(ExtraTitle, contentTitle);
			Extras.Put(ExtraText, contentText);
			ContentIntent = contentIntent;
		}

		public class Builder : Java.Lang.Object
		{
			readonly Notification m_notification = new Notification();

			public Builder(Context context)
			{
				m_notification.When = Java.Lang.JavaSystem.CurrentTimeMillis();
			}

			public Builder SetSmallIcon(int icon)
			{
				m_notification.Icon = icon;
				return this;
			}

			public Builder SetContentTitle(string title)
			{
				m_notification.Extras.Put(ExtraTitle, title);
				return this;
			}

			public Builder SetContentText(string text)
			{
				m_notification.Extras.Put(ExtraText, text);
				return this;
			}

			public Builder SetAutoCancel(bool autoCancel)
			{
				if (autoCancel)
					m_notification.Flags |= NotificationFlags.AutoCancel;
				else
					m_notification.Flags &= ~NotificationFlags.AutoCancel;
				return this;
			}

			public Builder SetContentIntent(PendingIntent intent)
			{
				m_notification.ContentIntent = intent;
				return this;
			}

			public Builder SetWhen(long when)
			{
				m_notification.When = when;
				return this;
			}

			public Notification Build()
			{
				return m_notification;
			}
		}
	}

	/// <summary>Keeps the notifications posted, by id, for the host to list and open.</summary>
	public sealed class NotificationManager : Java.Lang.Object
	{
		readonly Dictionary<int, Notification> m_posted = new Dictionary<int, Notification>();

		internal NotificationManager()
		{
		}

		public IDictionary<int, Notification> Posted
		{
			get { lock (m_posted) return new Dictionary<int, Notification>(m_posted); }
		}

		public static NotificationManager FromContext(Context context)
		{
			return (NotificationManager)context.GetSystemService(Context.NotificationService);
		}

		public void Notify(int id, Notification notification)
		{
			lock (m_posted)
				m_posted[id] = notification;
		}

		internal void Remove(int id)
		{
			lock (m_posted)
				m_posted.Remove(id);
		}
	}
}
