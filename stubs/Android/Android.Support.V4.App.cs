// Stand-in for the Android Support v4 App library (no Android device here): compat builders over the platform stand-in.
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Android.Support.V4.App
{
	public class NotificationCompat : Java.Lang.Object
	{
		public class Builder : Java.Lang.Object
		{
			readonly Notification.Builder m_builder;

			public Builder(Context context)
			{
				m_builder = new Notification.Builder(context);
			}

			public Builder SetAutoCancel(bool autoCancel)
			{
				m_builder.SetAutoCancel(autoCancel);
				return this;
			}

			public Builder SetContentIntent(PendingIntent intent)
			{
				m_builder.SetContentIntent(intent);
				return this;
			}

			public Builder SetContentTitle(string title)
			{
				m_builder.SetContentTitle(title);
				return this;
			}

			public Builder SetContentText(string text)
			{
				m_builder.SetContentText(text);
				return this;
			}

			public Builder SetSmallIcon(int icon)
			{
				m_builder.SetSmallIcon(icon);
				return this;
			}

			public Builder SetWhen(long when)
			{
				m_builder.SetWhen(when);
				return this;
			}

			public Notification Build()
			{
				return m_builder.Build();
			}
		}
	}

	/// <summary>Builds the back stack an activity intent opens with (no parent activities are declared, so it is the intents added).</summary>
	public sealed class TaskStackBuilder : Java.Lang.Object
	{
		readonly Context m_context;
		readonly List<Intent> m_intents = new List<Intent>();

		TaskStackBuilder(Context context)
		{
			m_context = context;
		}

		public static TaskStackBuilder Create(Context context)
		{
			return new TaskStackBuilder(context);
		}

		public TaskStackBuilder AddParentStack(Java.Lang.Class sourceActivityClass)
		{
			return this;
		}

		public TaskStackBuilder AddNextIntent(Intent nextIntent)
		{
			m_intents.Add(nextIntent);
			return this;
		}

		public PendingIntent GetPendingIntent(int requestCode, int flags)
		{
			return PendingIntent.GetActivity(m_context, requestCode, m_intents[m_intents.Count - 1], (PendingIntentFlags)flags);
		}
	}

	public static class ActivityCompat
	{
		public interface IOnRequestPermissionsResultCallback
		{
			void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults);
		}

		/// <summary>The stand-in grants every permission: the activity's callback hears so after this returns.</summary>
		public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
		{
			Host.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions,
				System.Array.ConvertAll(permissions, p => Android.Content.PM.Permission.Granted)));
		}
	}
}
