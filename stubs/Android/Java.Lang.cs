// Stand-in for Java.Lang and Java.Interop (no Java VM here): plain .NET objects under the Java names.
using System;
using Android.Runtime;

namespace Java.Lang
{
	public class Object : IJavaObject
	{
		public Object()
		{
		}

		/// <summary>
		/// Neither constructor makes a Java peer: Handle stays zero from the default one, and
		/// transfer is ignored, unlike Xamarin.Android, which creates or adopts a JNI reference.
		/// </summary>
		public Object(IntPtr handle, JniHandleOwnership transfer)
		{
			Handle = handle;
		}

		public IntPtr Handle { get; private set; }

		public static implicit operator Object(string value)
		{
			return value == null ? null : new String(value);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}

	public interface ICharSequence
	{
	}

	public sealed class String : Object, ICharSequence
	{
		readonly string m_value;

		public String(string value)
		{
			m_value = value;
		}

		public override string ToString()
		{
			return m_value;
		}
	}

	public static class Math
	{
		public static float Abs(float value)
		{
			return System.Math.Abs(value);
		}
	}

	public static class JavaSystem
	{
		public static long CurrentTimeMillis()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}
	}

	public sealed class Class : Object
	{
		Class(Type type)
		{
			Type = type;
		}

		public Type Type { get; private set; }

		public static Class FromType(Type type)
		{
			return new Class(type);
		}
	}
}

namespace Java.Interop
{
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
	public sealed class ExportAttribute : Attribute
	{
		public ExportAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}
}
