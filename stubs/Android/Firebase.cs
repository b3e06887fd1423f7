// Stand-in for the Firebase bindings (no Google services here): a token and messages handed in by the host.
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Firebase
{
	public class FirebaseOptions
	{
		public string ApplicationId { get; private set; }
		public string ApiKey { get; private set; }
		public string GcmSenderId { get; private set; }
		public string DatabaseUrl { get; private set; }
		public string StorageBucket { get; private set; }

		public class Builder
		{
			FirebaseOptions m_options = new FirebaseOptions();

			public Builder SetApplicationId(string value) { m_options.ApplicationId = value; return this; }
			public Builder SetApiKey(string value) { m_options.ApiKey = value; return this; }
			public Builder SetGcmSenderId(string value) { m_options.GcmSenderId = value; return this; }
			public Builder SetDatabaseUrl(string value) { m_options.DatabaseUrl = value; return this; }
			public Builder SetStorageBucket(string value) { m_options.StorageBucket = value; return this; }
			/// <summary>
			/// Returns the same options object on every call and checks nothing, where Firebase
			/// builds a new one and requires an application id.
			/// </summary>
			public FirebaseOptions Build() { return m_options; }
		}
	}

	public class FirebaseApp
	{
		static readonly List<FirebaseApp> s_apps = new List<FirebaseApp>();

		public string Name { get; private set; }
		public FirebaseOptions Options { get; private set; }

		public static IList<FirebaseApp> GetApps(Context context)
		{
			return new List<FirebaseApp>(s_apps);
		}

		public static FirebaseApp InitializeApp(Context context, FirebaseOptions options)
		{
			// A second call here adds another app with the same name, where Firebase throws when
			// the default app already exists.
			FirebaseApp app = new FirebaseApp { Name = "[DEFAULT]", Options = options };
			s_apps.Add(app);
			return app;
		}
	}
}

namespace Firebase.Iid
{
	public class FirebaseInstanceId
	{
		public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

		/// <summary>The registration token; the host sets it (null until then).</summary>
		public string Token { get; set; }
	}

	/// <summary>The host calls OnTokenRefresh after setting a new token.</summary>
	public class FirebaseInstanceIdService : Service
	{
		public virtual void OnTokenRefresh()
		{
		}
	}
}

namespace Firebase.Messaging
{
	/// <summary>The host hands messages to OnMessageReceived.</summary>
	public class FirebaseMessagingService : Service
	{
		public virtual void OnMessageReceived(RemoteMessage message)
		{
		}
	}

	public class RemoteMessage
	{
		public class Notification
		{
			public string Title { get; set; }
			public string Body { get; set; }
		}

		Notification m_notification;

		public RemoteMessage(IDictionary<string, string> data, Notification notification)
		{
			Data = data;
			m_notification = notification;
		}

		public IDictionary<string, string> Data { get; private set; }

		public Notification GetNotification()
		{
			return m_notification;
		}
	}
}
