// Stand-in for Android.Content.PM and Android.Content.Res (no Android device here): the app's manifest, the device's features, the app's assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;

namespace Android.Content.PM
{
	public enum ScreenOrientation
	{
		Portrait = 1,
	}

	public enum Permission
	{
		Granted = 0,
	}

	public class PackageInfo : Java.Lang.Object
	{
		public int VersionCode { get; internal set; }
	}

	public class PackageManager : Java.Lang.Object
	{
		public const string FeatureCamera = "android.hardware.camera";
		public const string FeatureCameraFlash = "android.hardware.camera.flash";
		public const string FeatureCameraFront = "android.hardware.camera.front";
		public const string FeatureLocation = "android.hardware.location";
		public const string FeatureTelephony = "android.hardware.telephony";

		static readonly XNamespace s_android = "http://schemas.android.com/apk/res/android";
		static XElement s_manifest;
		static string s_manifestFile;

		internal static readonly PackageManager Instance = new PackageManager();

		/// <summary>What the stand-in device has; the host may change it.</summary>
		public static readonly HashSet<string> SystemFeatures = new HashSet<string> { FeatureCamera, FeatureCameraFlash, FeatureLocation, FeatureTelephony };

		PackageManager()
		{
		}

		/// <summary>The app's Properties/AndroidManifest.xml.</summary>
		internal static XElement Manifest
		{
			get
			{
				string file = Path.Combine(Context.AppPath, "Properties", "AndroidManifest.xml");
				if (s_manifestFile != file)
				{
					s_manifest = XDocument.Load(file).Root;
					s_manifestFile = file;
				}
				return s_manifest;
			}
		}

		public bool HasSystemFeature(string name)
		{
			return SystemFeatures.Contains(name);
		}

		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			if (packageName != (string)Manifest.Attribute("package"))
				throw new NameNotFoundException(packageName);
			// The flags are ignored and only the version code is filled, from the manifest's
			// versionCode attribute or 0 when it has none, unlike Android, which also fills the
			// fields those flags ask for.
			return new PackageInfo { VersionCode = (int?)Manifest.Attribute(s_android + "versionCode") ?? 0 };
		}

		public class NameNotFoundException : Exception
		{
			public NameNotFoundException(string name) : base(name)
			{
			}
		}
	}

	[Flags]
	public enum PackageInfoFlags
	{
	}
}

namespace Android.Content.Res
{
	/// <summary>Reads the app's Assets folder.</summary>
	public sealed class AssetManager : Java.Lang.Object
	{
		readonly string m_root;

		internal AssetManager(string root)
		{
			m_root = root;
		}

		public Stream Open(string fileName)
		{
			return File.OpenRead(Path.Combine(m_root, fileName));
		}

		public string[] List(string path)
		{
			string folder = Path.Combine(m_root, path);
			// A folder that does not exist throws DirectoryNotFoundException in this stub, unlike
			// Android, which gives an empty array.
			return Directory.GetFileSystemEntries(folder).Select(Path.GetFileName).ToArray();
		}
	}

	/// <summary>The resources: the framework's strings the app names, and the app's own from its Resources/values files.</summary>
	public class Resources : Java.Lang.Object
	{
		static readonly Dictionary<int, string> s_frameworkStrings = new Dictionary<int, string>
		{
			{ Android.Resource.String.Cancel, "Cancel" },
			{ Android.Resource.String.DialogAlertTitle, "Attention" },
			{ Android.Resource.String.Ok, "OK" },
		};

		internal static readonly Resources Instance = new Resources();

		Resources()
		{
		}

		public Android.Util.DisplayMetrics DisplayMetrics
		{
			get
			{
				Android.Util.DisplayMetrics metrics = new Android.Util.DisplayMetrics();
				Android.Content.WindowManager.Screen.GetMetrics(metrics);
				return metrics;
			}
		}

		/// <summary>The app's drawable of that id (a file in its Resources/drawable folder).</summary>
		public Android.Graphics.Drawables.Drawable GetDrawable(int id)
		{
			string name = NameOf("Drawable", id);
			if (name == null || Directory.GetFiles(Path.Combine(Context.AppPath, "Resources", "drawable"), name + ".*").Length == 0)
				throw new KeyNotFoundException("No drawable resource 0x" + id.ToString("x8"));
			return new Android.Graphics.Drawables.ResourceDrawable(name);
		}

		public string GetString(int id)
		{
			string text;
			if (s_frameworkStrings.TryGetValue(id, out text))
				return text;
			string name = NameOf("String", id);
			foreach (string file in Directory.GetFiles(Path.Combine(Context.AppPath, "Resources", "values"), "*.xml"))
			{
				XElement element = XDocument.Load(file).Root.Elements("string").FirstOrDefault(e => (string)e.Attribute("name") == name);
				if (element != null)
					return element.Value;
			}
			// Only Resources/values is searched, with no locale-qualified folders such as
			// values-fr, and a missing id throws KeyNotFoundException, unlike Android, which picks
			// the values for the device's locale and throws Resources.NotFoundException.
			throw new KeyNotFoundException("No string resource 0x" + id.ToString("x8"));
		}

		/// <summary>The value of a name in the app's Resource class (nested class kind: "Id", "String"...).</summary>
		internal static int ValueOf(string kind, string name)
		{
			Type type = Host.AppAssembly.GetType(Host.AppAssembly.GetName().Name + ".Resource+" + kind);
			FieldInfo field = type == null ? null : type.GetField(name, BindingFlags.Public | BindingFlags.Static);
			if (field == null)
				throw new KeyNotFoundException("No resource " + kind + "." + name);
			return (int)field.GetValue(null);
		}

		/// <summary>The name the app's Resource class gives an id of a kind (its nested class: "String", "Layout", "Id"...), or null.</summary>
		internal static string NameOf(string kind, int id)
		{
			Type type = Host.AppAssembly.GetType(Host.AppAssembly.GetName().Name + ".Resource+" + kind);
			FieldInfo field = type == null ? null : type.GetFields(BindingFlags.Public | BindingFlags.Static)
				.FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id);
			return field == null ? null : field.Name;
		}
	}
}
