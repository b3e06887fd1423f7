// Stand-in for the Android system's side of the app (no Android device here): the UI thread's message loop, activities, services, broadcasts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Runtime;
using Firebase.Iid;
using Firebase.Messaging;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace Android
{
	/// <summary>
	/// Does what Android does for the app. The thread that calls <see cref="Start"/> is the UI thread: the app's
	/// UI-thread code runs from its message queue while that thread is in <see cref="RunUntilIdle"/> or <see cref="Wait"/>,
	/// and Start installs there a SynchronizationContext that posts to that queue (await and WebClient events come back to it).
	/// </summary>
	public static partial class Host
	{
		sealed class Entry
		{
			public long Due;
			public Action Action;
			public object Owner;
			public int What;
		}

		/// <summary>Posts continuations (await, WebClient's completed events) to the UI thread, counting the operations under way.</summary>
		sealed class UiContext : SynchronizationContext
		{
			public int Operations;

			public override void Post(SendOrPostCallback d, object state)
			{
				Host.Post(() => d(state));
			}

			public override void OperationStarted()
			{
				Interlocked.Increment(ref Operations);
			}

			public override void OperationCompleted()
			{
				Interlocked.Decrement(ref Operations);
			}

			public override SynchronizationContext CreateCopy()
			{
				return this;
			}
		}

		static readonly List<Entry> s_queue = new List<Entry>();
		static readonly Stopwatch s_clock = Stopwatch.StartNew();
		static readonly List<Activity> s_stack = new List<Activity>();
		static readonly Dictionary<Type, Service> s_services = new Dictionary<Type, Service>();
		static readonly List<Intent> s_sent = new List<Intent>();
		static UiContext s_context = new UiContext();
		static Thread s_uiThread;
		static int s_work;
		// pool threads busy with work of the host's own process (a test runner's, say): the fewest seen since Start
		static int s_poolBaseline;
		static int s_startId;
		// the home key sent the app to the background: its front activity is paused and stopped until another starts
		static bool s_background;

		internal static Assembly AppAssembly { get; private set; }

		/// <summary>Whether the app ended its process (Process.KillProcess) or crashed.</summary>
		public static bool Killed { get; private set; }

		/// <summary>The activity in front, or null when none is open.</summary>
		public static Activity CurrentActivity
		{
			get { return s_stack.Count == 0 ? null : s_stack[s_stack.Count - 1]; }
		}

		/// <summary>Intents the app gave to the system (no class of its own named: view, dial, send, chooser, Google services).</summary>
		public static IList<Intent> SentIntents
		{
			get { lock (s_sent) return s_sent.ToArray(); }
		}

		public static IList<AlarmManager.Alarm> Alarms
		{
			get { return AlarmService.Alarms; }
		}

		public static IDictionary<int, Notification> Notifications
		{
			get { return NotificationService.Posted; }
		}

		static AlarmManager AlarmService
		{
			get { return (AlarmManager)Application.Context.GetSystemService(Context.AlarmService); }
		}

		static NotificationManager NotificationService
		{
			get { return (NotificationManager)Application.Context.GetSystemService(Context.NotificationService); }
		}

		/// <summary>Queues what Android does on launch: create the app's Application and start its main launcher activity.</summary>
		public static void Start(Assembly appAssembly, string appPath, string dataPath)
		{
			lock (s_queue)
			{
				s_queue.Clear();
				Killed = false;
			}
			s_stack.Clear();
			s_background = false;
			s_dialogs.Clear();
			s_toastMark = Android.Widget.Toast.Shown.Count;
			s_scriptMark = Android.Webkit.WebView.Recorded;
			AndroidEnvironment.Reset();
			lock (s_services)
				s_services.Clear();
			lock (s_sent)
				s_sent.Clear();
			if (Context.DeviceDataPath != dataPath)
				Context.ResetServices();
			Context.AppPath = appPath;
			Context.DeviceDataPath = dataPath;
			AppAssembly = appAssembly;
			s_uiThread = Thread.CurrentThread;
			s_poolBaseline = int.MaxValue;
			for (int i = 0; i < 5; i++, Thread.Sleep(10))
				_ = Busy;
			s_context = new UiContext();
			SynchronizationContext.SetSynchronizationContext(s_context);

			Type[] types = appAssembly.GetTypes();
			Type appType = types.First(t => t.IsDefined(typeof(ApplicationAttribute)));
			Type mainType = types.First(t => t.GetCustomAttribute<ActivityAttribute>() is ActivityAttribute a && a.MainLauncher);
			Post(() =>
			{
				Application app = (Application)Activator.CreateInstance(appType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
				app.OnCreate();
				StartActivity(app, new Intent(app, mainType), -1);
			});
		}

		/// <summary>Presses the back key: it cancels the dialog on top when it is cancelable (one that is not keeps it), else goes to the current activity.</summary>
		public static void Back()
		{
			s_toastMark = Android.Widget.Toast.Shown.Count;
			s_scriptMark = Android.Webkit.WebView.Recorded;
			Post(() =>
			{
				Dialog dialog = TopDialog;
				if (dialog != null)
				{
					if (dialog.Cancelable)
						dialog.Dismiss();
				}
				else if (CurrentActivity != null)
					CurrentActivity.OnBackPressed();
			});
		}

		/// <summary>Presses the home key: the activity in front pauses and stops; an activity started later (from a notification, say) brings the app back.</summary>
		public static void Home()
		{
			Post(() =>
			{
				if (CurrentActivity == null || s_background)
					return;
				s_background = true;
				CurrentActivity.PerformPause();
				CurrentActivity.PerformStop();
			});
		}

		/// <summary>
		/// Runs the UI thread until nothing is queued (delayed messages included) and no background work of the app is
		/// under way, or the time runs out. Returns false when it ran out. An exception on the UI thread crashes the
		/// app and comes out of here.
		/// </summary>
		public static bool RunUntilIdle(double timeoutSeconds = 30)
		{
			long end = s_clock.ElapsedMilliseconds + (long)(timeoutSeconds * 1000);
			int quiet = 0;
			while (!Killed && s_clock.ElapsedMilliseconds < end)
			{
				if (RunNext(Math.Min(end, s_clock.ElapsedMilliseconds + 20)))
					quiet = 0;
				else if (Busy)
					quiet = 0;
				else if (++quiet == 3)
					return true;
			}
			return Killed;
		}

		/// <summary>Runs the UI thread for the given time (the host's clock is real time).</summary>
		public static void Wait(double seconds)
		{
			long end = s_clock.ElapsedMilliseconds + (long)(seconds * 1000);
			while (!Killed && s_clock.ElapsedMilliseconds < end)
				RunNext(end);
		}

		/// <summary>Fires an alarm the app set: it is taken off and its pending intent sent.</summary>
		public static void FireAlarm(AlarmManager.Alarm alarm)
		{
			AlarmService.Cancel(alarm.Operation);
			alarm.Operation.Send();
		}

		/// <summary>Opens a posted notification (as a tap on it): sends its content intent, and removes it when it cancels itself.</summary>
		public static void OpenNotification(int id)
		{
			Notification notification = NotificationService.Posted[id];
			if ((notification.Flags & NotificationFlags.AutoCancel) != 0)
				NotificationService.Remove(id);
			if (notification.ContentIntent != null)
				notification.ContentIntent.Send();
		}

		/// <summary>Delivers a push message as Firebase does: to the app's messaging service, on a worker thread.</summary>
		public static void DeliverPush(RemoteMessage message)
		{
			FirebaseMessagingService service = (FirebaseMessagingService)ServiceFor("com.google.firebase.MESSAGING_EVENT");
			RunInBackground(Task.CompletedTask, () => service.OnMessageReceived(message));
		}

		/// <summary>Gives the device a new push token and tells the app's instance id service, as Firebase does.</summary>
		public static void RefreshPushToken(string token)
		{
			FirebaseInstanceId.Instance.Token = token;
			FirebaseInstanceIdService service = (FirebaseInstanceIdService)ServiceFor("com.google.firebase.INSTANCE_ID_EVENT");
			RunInBackground(Task.CompletedTask, service.OnTokenRefresh);
		}

		#region The UI thread's queue

		/// <summary>Queues an action on the UI thread after the delay; owner and what let a Handler remove its messages.</summary>
		internal static void Post(Action action, long delayMillis = 0, object owner = null, int what = 0)
		{
			lock (s_queue)
			{
				if (Killed)
					return;
				Entry entry = new Entry { Due = s_clock.ElapsedMilliseconds + delayMillis, Action = action, Owner = owner, What = what };
				s_queue.Insert(s_queue.FindLastIndex(e => e.Due <= entry.Due) + 1, entry);
				Monitor.PulseAll(s_queue);
			}
		}

		internal static void RemoveMessages(object owner, int what)
		{
			lock (s_queue)
				s_queue.RemoveAll(e => e.Owner == owner && e.What == what);
		}

		internal static void RunOnUiThread(Action action)
		{
			if (Thread.CurrentThread == s_uiThread)
				action();
			else
				Post(action);
		}

		/// <summary>Runs work off the UI thread after the previous work, counted as the app's background work; an exception in it crashes the app.</summary>
		internal static Task RunInBackground(Task after, Action work)
		{
			Interlocked.Increment(ref s_work);
			return after.ContinueWith(previous =>
			{
				try
				{
					work();
				}
				catch (Exception e)
				{
					Post(() => ExceptionDispatchInfo.Throw(e));
				}
				finally
				{
					Interlocked.Decrement(ref s_work);
				}
			}, TaskScheduler.Default);
		}

		/// <summary>Runs the next action that is due, waiting for one until the given time; false when none came.</summary>
		static bool RunNext(long waitUntil)
		{
			Entry next;
			lock (s_queue)
			{
				while (true)
				{
					long now = s_clock.ElapsedMilliseconds;
					if (s_queue.Count > 0 && s_queue[0].Due <= now)
					{
						next = s_queue[0];
						s_queue.RemoveAt(0);
						break;
					}
					long wait = Math.Min(waitUntil, s_queue.Count > 0 ? s_queue[0].Due : long.MaxValue) - now;
					if (wait <= 0 || Killed)
						return false;
					Monitor.Wait(s_queue, (int)wait);
				}
			}
			SynchronizationContext.SetSynchronizationContext(s_context);
			try
			{
				next.Action();
			}
			catch (Exception e)
			{
				AndroidEnvironment.Raise(e);
				Kill();
				throw;
			}
			return true;
		}

		/// <summary>Whether anything is queued or the app has work under way: its services' work, WebClient calls, or thread-pool work.</summary>
		static bool Busy
		{
			get
			{
				int max, free, io;
				ThreadPool.GetMaxThreads(out max, out io);
				ThreadPool.GetAvailableThreads(out free, out io);
				int pool = max - free - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0);
				s_poolBaseline = Math.Min(s_poolBaseline, pool);
				lock (s_queue)
					return s_queue.Count > 0 || s_work > 0 || s_context.Operations > 0 || pool > s_poolBaseline || ThreadPool.PendingWorkItemCount > 0;
			}
		}

		internal static void Kill()
		{
			lock (s_queue)
			{
				Killed = true;
				s_queue.Clear();
			}
		}

		#endregion

		#region Activities

		/// <summary>Starts the activity the intent names after the current UI-thread work, or gives the intent to the system when it names none.</summary>
		internal static void StartActivity(Context caller, Intent intent, int requestCode)
		{
			if (intent.ComponentType == null)
			{
				lock (s_sent)
					s_sent.Add(intent);
				return;
			}
			Post(() => Launch(caller as Activity, intent, requestCode));
		}

		static void Launch(Activity caller, Intent intent, int requestCode)
		{
			Activity top = CurrentActivity;
			List<Activity> ending = new List<Activity>();
			int cleared = (intent.Flags & ActivityFlags.ClearTop) != 0 ? s_stack.FindLastIndex(a => a.GetType() == intent.ComponentType) : -1;
			if (cleared >= 0)
				ending.AddRange(s_stack.Skip(cleared).Reverse());
			else if (top != null && top.GetType().GetCustomAttribute<ActivityAttribute>() is ActivityAttribute declared && declared.NoHistory)
				ending.Add(top);

			Activity activity = (Activity)Activator.CreateInstance(intent.ComponentType, true);
			activity.Intent = intent;
			if (requestCode >= 0)
			{
				activity.ResultTo = caller;
				activity.RequestCode = requestCode;
			}
			bool shown = !s_background;
			s_background = false;
			if (top != null && shown)
				top.PerformPause();
			s_stack.RemoveAll(ending.Contains);
			s_stack.Add(activity);
			activity.PerformCreate();
			activity.PerformStart();
			activity.PerformResume();
			if (top != null && shown)
				top.PerformStop();
			foreach (Activity gone in ending)
				gone.PerformDestroy();
		}

		internal static void Finish(Activity activity)
		{
			Post(() =>
			{
				int index = s_stack.IndexOf(activity);
				if (index < 0)
					return;
				s_stack.RemoveAt(index);
				if (index == s_stack.Count)
				{
					activity.PerformPause();
					Activity below = CurrentActivity;
					if (below != null)
					{
						if (activity.ResultTo == below)
							below.PerformActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
						below.PerformStart();
						below.PerformResume();
					}
					activity.PerformStop();
				}
				activity.PerformDestroy();
			});
		}

		#endregion

		#region Services and broadcasts

		/// <summary>Starts the service the intent names (one instance of each, as Android keeps it), or gives the intent to the system.</summary>
		internal static void StartService(Intent intent)
		{
			if (intent.ComponentType == null)
			{
				lock (s_sent)
					s_sent.Add(intent);
				return;
			}
			Post(() => ServiceOf(intent.ComponentType).OnStartCommand(intent, 0, Interlocked.Increment(ref s_startId)));
		}

		static Service ServiceOf(Type type)
		{
			lock (s_services)
			{
				Service service;
				if (!s_services.TryGetValue(type, out service))
				{
					service = (Service)Activator.CreateInstance(type, true);
					s_services[type] = service;
				}
				return service;
			}
		}

		/// <summary>The app's service whose [IntentFilter] takes the action.</summary>
		static Service ServiceFor(string action)
		{
			return ServiceOf(AppAssembly.GetTypes().First(t => typeof(Service).IsAssignableFrom(t)
				&& t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action))));
		}

		/// <summary>Delivers a broadcast on the UI thread to the receiver class it names, or else to the app's [BroadcastReceiver]s
		/// whose [IntentFilter] takes its action (the system's broadcasts, e.g. GCM's or boot's, come this way); one that none takes goes to the system.</summary>
		public static void SendBroadcast(Intent intent)
		{
			List<Type> receivers = intent.ComponentType != null ? new List<Type> { intent.ComponentType } : AppAssembly.GetTypes().Where(t => t.IsDefined(typeof(BroadcastReceiverAttribute))
				&& t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))).ToList();
			if (receivers.Count == 0)
			{
				lock (s_sent)
					s_sent.Add(intent);
				return;
			}
			foreach (Type receiver in receivers)
				Post(() => ((BroadcastReceiver)Activator.CreateInstance(receiver, true)).OnReceive(Application.Context, intent));
		}

		#endregion
	}
}
