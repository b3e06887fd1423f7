// Stand-in for Android.Runtime (no Xamarin runtime here): the binding attributes and helpers the app names.
using System;
using System.Reflection;

namespace Android.Runtime
{
	public enum JniHandleOwnership
	{
		DoNotTransfer = 0,
		TransferLocalRef = 1,
		TransferGlobalRef = 2,
	}

	public interface IJavaObject : IDisposable
	{
		IntPtr Handle { get; }
	}

	public static class Extensions
	{
		public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class
		{
			return (TResult)instance;
		}
	}

	public class RaiseThrowableEventArgs : EventArgs
	{
		public RaiseThrowableEventArgs(Exception exception)
		{
			Exception = exception;
		}

		public Exception Exception { get; private set; }
	}

	public static class AndroidEnvironment
	{
		public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

		/// <summary>Tells the app's handlers of an exception that is about to crash it.</summary>
		internal static void Raise(Exception exception)
		{
			EventHandler<RaiseThrowableEventArgs> handler = UnhandledExceptionRaiser;
			if (handler != null)
				handler(null, new RaiseThrowableEventArgs(exception));
		}

		/// <summary>Drops the handlers of a previous run of the app (the host starts it anew).</summary>
		internal static void Reset()
		{
			UnhandledExceptionRaiser = null;
		}
	}

	/// <summary>Runs the app's generated Resource.UpdateIdValues once, as Xamarin does for the application designer.</summary>
	public static class ResourceIdManager
	{
		static readonly object s_lock = new object();
		static bool s_updated;

		public static void UpdateIdValues()
		{
			lock (s_lock)
			{
				if (s_updated)
					return;
				s_updated = true;
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type designer = assembly.GetType(assembly.GetName().Name + ".Resource");
					MethodInfo update = designer == null ? null : designer.GetMethod("UpdateIdValues", BindingFlags.Public | BindingFlags.Static);
					if (update != null)
						update.Invoke(null, null);
				}
			}
		}
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class PreserveAttribute : Attribute
	{
		public bool AllMembers;
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute
	{
	}
}
