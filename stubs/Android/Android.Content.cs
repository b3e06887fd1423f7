// Stand-in for Android.Content (no Android device here): contexts, intents, receivers and file-backed shared preferences.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Net;
using Android.OS;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string AlarmService = "alarm";
		public const string ClipboardService = "clipboard";
		public const string ConnectivityService = "connectivity";
		public const string InputMethodService = "input_method";
		public const string LayoutInflaterService = "layout_inflater";
		public const string LocationService = "location";
		public const string NotificationService = "notification";
		public const string PowerService = "power";
		public const string WindowService = "window";

		#region Set by the host

		/// <summary>Folder of the app as shipped (its Xamarin project folder: Assets/, Resources/, Properties/AndroidManifest.xml).</summary>
		public static string AppPath { get; set; }

		/// <summary>Folder of the stand-in device's storage (the app's files and preferences, external storage).</summary>
		public static string DeviceDataPath { get; set; }

		#endregion

		static readonly Dictionary<string, Java.Lang.Object> s_services = new Dictionary<string, Java.Lang.Object>();

		/// <summary>Forgets the device's services (a new device: the host starts on another data folder).</summary>
		internal static void ResetServices()
		{
			lock (s_services)
				s_services.Clear();
		}

		protected Context()
		{
		}

		protected Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
		{
		}

		public virtual Context ApplicationContext
		{
			get { return Application.Context; }
		}

		public virtual string PackageName
		{
			get { return PackageManager.Manifest.Attribute("package").Value; }
		}

		public virtual AssetManager Assets
		{
			// A new AssetManager is made on each call, unlike Android, which gives the context's
			// one AssetManager.
			get { return new AssetManager(Path.Combine(AppPath, "Assets")); }
		}

		public virtual Resources Resources
		{
			get { return Resources.Instance; }
		}

		public virtual ContentResolver ContentResolver
		{
			get { return ContentResolver.Instance; }
		}

		public virtual PackageManager PackageManager
		{
			get { return PackageManager.Instance; }
		}

		public virtual Java.IO.File FilesDir
		{
			get
			{
				string path = Path.Combine(DeviceDataPath, "files");
				Directory.CreateDirectory(path);
				return new Java.IO.File(path);
			}
		}

		/// <summary>The device's system services: one of each for the whole device.</summary>
		public virtual Java.Lang.Object GetSystemService(string name)
		{
			lock (s_services)
			{
				Java.Lang.Object service;
				if (!s_services.TryGetValue(name, out service))
				{
					switch (name)
					{
						case AlarmService: service = new AlarmManager(); break;
						case NotificationService: service = new NotificationManager(); break;
						case ConnectivityService: service = new ConnectivityManager(); break;
						case PowerService: service = new PowerManager(); break;
						case LocationService: service = new Android.Locations.LocationManager(); break;
						case InputMethodService: service = new Android.Views.InputMethods.InputMethodManager(); break;
						case ClipboardService: service = new Android.Text.ClipboardManager(); break;
						case WindowService: service = new WindowManager(); break;
						case LayoutInflaterService: return new Android.Views.LayoutInflater(this);
						default: return null;
					}
					s_services[name] = service;
				}
				return service;
			}
		}

		public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
		{
			return SharedPreferences.Open(Path.Combine(DeviceDataPath, "shared_prefs", name + ".xml"));
		}

		public virtual void StartActivity(Intent intent)
		{
			Host.StartActivity(this, intent, -1);
		}

		public virtual void StartActivity(Type type)
		{
			StartActivity(new Intent(this, type));
		}

		public TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet set, int[] attrs)
		{
			return new TypedArray(set, attrs);
		}

		public virtual void StartService(Intent service)
		{
			Host.StartService(service);
		}
	}

	/// <summary>The attribute values a view's layout gave for the attributes asked (none when the view was made in code). Here in Android.Content, where the app looks for it.</summary>
	public class TypedArray : Java.Lang.Object
	{
		readonly Android.Util.IAttributeSet m_set;
		readonly int[] m_attrs;

		internal TypedArray(Android.Util.IAttributeSet set, int[] attrs)
		{
			m_set = set;
			m_attrs = attrs;
		}

		/// <summary>The value the layout gave the attribute (by its name in the app's Resource.Attribute, in the app's namespace), or null.</summary>
		public string GetString(int index)
		{
			if (m_set == null)
				return null;
			// The attribute's raw text is returned, so a reference such as @string/title comes
			// back as written, unlike Android, which resolves it to that string resource's value.
			string name = Resources.NameOf("Attribute", m_attrs[index]);
			XAttribute attribute = ((Android.Views.LayoutAttributes)m_set).Element.Attributes()
				.FirstOrDefault(a => a.Name.LocalName == name && a.Name.Namespace != Android.Views.LayoutInflater.AndroidNs);
			return attribute == null ? null : attribute.Value;
		}
	}

	public sealed class ContentResolver : Java.Lang.Object
	{
		internal static readonly ContentResolver Instance = new ContentResolver();

		ContentResolver()
		{
		}
	}

	/// <summary>The window service: the stand-in device's one screen, 720x1280 pixels at density 2 (xhdpi).</summary>
	sealed class WindowManager : Java.Lang.Object, Android.Views.IWindowManager
	{
		internal static readonly Android.Views.Display Screen = new Android.Views.Display(720, 1280, 2f);

		public Android.Views.Display DefaultDisplay
		{
			get { return Screen; }
		}
	}

	public enum FileCreationMode
	{
		Private = 0,
	}

	[Flags]
	public enum ActivityFlags
	{
		ClearTop = 0x4000000,
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionDial = "android.intent.action.DIAL";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionSendto = "android.intent.action.SENDTO";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraTitle = "android.intent.extra.TITLE";

		Bundle m_extras;

		public Intent()
		{
		}

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(string action, Android.Net.Uri uri)
		{
			Action = action;
			Data = uri;
		}

		public Intent(Context packageContext, Type type)
		{
			// The context is not used: the component is only the class, with no package taken from
			// the context as Android does.
			ComponentType = type;
		}

		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public string Type { get; private set; }
		public string Package { get; private set; }
		public ActivityFlags Flags { get; private set; }

		/// <summary>The class this intent names (its component), or null for an implicit intent.</summary>
		public Type ComponentType { get; private set; }

		/// <summary>The extras put so far, or null when there are none.</summary>
		public Bundle Extras
		{
			get { return m_extras == null ? null : new Bundle(m_extras); }
		}

		public static Intent CreateChooser(Intent target, string title)
		{
			Intent chooser = new Intent(ActionChooser);
			chooser.Put(ExtraIntent, target);
			chooser.Put(ExtraTitle, title);
			return chooser;
		}

		public Intent SetPackage(string packageName)
		{
			Package = packageName;
			return this;
		}

		public Intent SetType(string type)
		{
			// Setting the type leaves Data as it was, and SetData leaves Type as it was, unlike
			// Android, where each clears the other.
			Type = type;
			return this;
		}

		public Intent SetData(Android.Net.Uri data)
		{
			Data = data;
			return this;
		}

		public Intent SetClass(Context packageContext, Type type)
		{
			ComponentType = type;
			return this;
		}

		public Intent AddFlags(ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}

		Intent Put(string name, object value)
		{
			if (m_extras == null)
				m_extras = new Bundle();
			m_extras.Put(name, value);
			return this;
		}

		public Intent PutExtra(string name, string value) { return Put(name, value); }
		public Intent PutExtra(string name, string[] value) { return Put(name, value); }
		public Intent PutExtra(string name, int value) { return Put(name, value); }
		public Intent PutExtra(string name, long value) { return Put(name, value); }
		public Intent PutExtra(string name, bool value) { return Put(name, value); }
		public Intent PutExtra(string name, IParcelable value) { return Put(name, value); }

		public void RemoveExtra(string name)
		{
			if (m_extras != null)
				m_extras.Remove(name);
		}

		object Get(string name)
		{
			return m_extras == null ? null : m_extras.Get(name);
		}

		public string GetStringExtra(string name)
		{
			return Get(name) as string;
		}

		public long GetLongExtra(string name, long defaultValue)
		{
			object value = Get(name);
			return value is long ? (long)value : defaultValue;
		}

		public bool GetBooleanExtra(string name, bool defaultValue)
		{
			object value = Get(name);
			return value is bool ? (bool)value : defaultValue;
		}

		/// <summary>Whether both name the same thing to start (Android's filterEquals: action, data, type, package, class).</summary>
		public bool FilterEquals(Intent other)
		{
			// Categories are not compared, since this Intent keeps none, unlike Android's
			// filterEquals, which also compares them.
			return other != null && Action == other.Action && Equals(Data, other.Data) && Type == other.Type
				&& Package == other.Package && ComponentType == other.ComponentType;
		}
	}

	public interface IParcelable
	{
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class BroadcastReceiverAttribute : Attribute
	{
		public string Permission { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions)
		{
			Actions = actions;
		}

		public string[] Actions { get; private set; }
		public string[] Categories { get; set; }
	}

	public interface ISharedPreferences
	{
		string GetString(string key, string defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor Remove(string key);
		bool Commit();
	}

	/// <summary>Shared preferences kept in an XML file, as Android does (one file per name, shared by all who open it).</summary>
	sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
	{
		static readonly Dictionary<string, SharedPreferences> s_opened = new Dictionary<string, SharedPreferences>();

		readonly string m_file;
		readonly Dictionary<string, string> m_values = new Dictionary<string, string>();

		SharedPreferences(string file)
		{
			m_file = file;
			if (File.Exists(file))
			{
				foreach (XElement element in XDocument.Load(file).Root.Elements("string"))
					m_values[(string)element.Attribute("name")] = element.Value;
			}
		}

		public static SharedPreferences Open(string file)
		{
			lock (s_opened)
			{
				SharedPreferences prefs;
				if (!s_opened.TryGetValue(file, out prefs))
				{
					prefs = new SharedPreferences(file);
					s_opened[file] = prefs;
				}
				return prefs;
			}
		}

		public string GetString(string key, string defValue)
		{
			lock (m_values)
			{
				string value;
				return m_values.TryGetValue(key, out value) ? value : defValue;
			}
		}

		public ISharedPreferencesEditor Edit()
		{
			return new Editor(this);
		}

		bool Apply(Dictionary<string, string> puts, HashSet<string> removes)
		{
			lock (m_values)
			{
				// All removes run before all puts, so in one edit a key both removed and put keeps
				// the put value whatever the call order: PutString("a", "x") then Remove("a")
				// leaves "a" = "x", unlike Android, where the later call on the editor wins and
				// "a" is removed.
				foreach (string key in removes)
					m_values.Remove(key);
				foreach (KeyValuePair<string, string> pair in puts)
					m_values[pair.Key] = pair.Value;
				Directory.CreateDirectory(Path.GetDirectoryName(m_file));
				// A failed write throws from Save out through Commit, unlike Android, whose commit
				// returns false when the file cannot be written.
				new XDocument(new XElement("map", m_values.Select(pair => new XElement("string", new XAttribute("name", pair.Key), pair.Value)))).Save(m_file);
				return true;
			}
		}

		sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly SharedPreferences m_prefs;
			readonly Dictionary<string, string> m_puts = new Dictionary<string, string>();
			readonly HashSet<string> m_removes = new HashSet<string>();

			public Editor(SharedPreferences prefs)
			{
				m_prefs = prefs;
			}

			public ISharedPreferencesEditor PutString(string key, string value)
			{
				m_puts[key] = value;
				return this;
			}

			public ISharedPreferencesEditor Remove(string key)
			{
				m_removes.Add(key);
				return this;
			}

			public bool Commit()
			{
				bool done = m_prefs.Apply(m_puts, m_removes);
				m_puts.Clear();
				m_removes.Clear();
				return done;
			}
		}
	}

	public interface IDialogInterface
	{
	}

	public interface IDialogInterfaceOnClickListener
	{
		void OnClick(IDialogInterface dialog, int which);
	}

	public interface IDialogInterfaceOnCancelListener
	{
		void OnCancel(IDialogInterface dialog);
	}

	public enum DialogButtonType
	{
		Positive = -1,
		Negative = -2,
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which)
		{
			Which = which;
		}

		public int Which { get; private set; }
	}
}
