// Stand-in for the Android system's side of the app (no Android device here): the dialogs on the screen, a text of what the screen shows, and the user's touches on it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace Android
{
	public static partial class Host
	{
		static readonly List<Dialog> s_dialogs = new List<Dialog>();
		static int s_toastMark;
		static int s_scriptMark;
		static OptionsMenu s_menu;
		static Activity s_menuOwner;

		#region Dialogs

		internal static void ShowDialog(Dialog dialog)
		{
			dialog.Owner = dialog.Context as Activity ?? CurrentActivity;
			s_dialogs.Remove(dialog);
			s_dialogs.Add(dialog);
		}

		internal static void DismissDialog(Dialog dialog)
		{
			s_dialogs.Remove(dialog);
		}

		/// <summary>The dialog on top of the current activity, or null (the dialogs of activities that are gone go with them).</summary>
		static Dialog TopDialog
		{
			get
			{
				s_dialogs.RemoveAll(d => !s_stack.Contains(d.Owner));
				return s_dialogs.LastOrDefault(d => d.Owner == CurrentActivity);
			}
		}

		#endregion

		#region The screen as text

		/// <summary>
		/// What the screen shows: the current activity's class and title, its visible views one a line indented by depth
		/// (id name, or type name for a view with no id; containers with no id are left out), the dialogs on it, the scripts web views ran and the last toast
		/// shown since the last command.
		/// </summary>
		public static string Screen()
		{
			Activity activity = CurrentActivity;
			if (activity == null)
				return Killed ? "(the app has ended)" : "(no activity)";
			if (s_background)
				return "(the home screen: the app is in the background)";
			StringBuilder text = new StringBuilder();
			ActivityAttribute declared = activity.GetType().GetCustomAttribute<ActivityAttribute>();
			string title = activity.Title ?? (declared == null ? null : declared.Label);
			text.AppendLine(activity.GetType().FullName + (title == null ? "" : " \"" + title + "\""));
			Render(text, activity.Window.DecorView, 1);
			s_dialogs.RemoveAll(d => !s_stack.Contains(d.Owner));
			foreach (Dialog dialog in s_dialogs.Where(d => d.Owner == activity))
			{
				text.AppendLine("dialog " + dialog.GetType().Name);
				AlertDialog alert = dialog as AlertDialog;
				if (alert != null && alert.Title != null)
					Line(text, 1, "title: " + OneLine(alert.Title));
				if (alert != null && alert.Message != null)
					Line(text, 1, "message: " + OneLine(alert.Message));
				if (alert != null && alert.Buttons.Count > 0)
					Line(text, 1, "buttons: " + string.Join(" | ", alert.Buttons.OrderByDescending(b => b.Key).Select(b => b.Value)));
				Render(text, dialog.Window.DecorView, 1);
			}
			if (Toast.Shown.Count > s_toastMark)
				text.AppendLine("toast: " + OneLine(Toast.Shown[Toast.Shown.Count - 1].Text));
			return text.ToString();
		}

		static void Render(StringBuilder text, View view, int depth)
		{
			if (view.Visibility != ViewStates.Visible)
				return;
			string name = IdName(view);
			AdapterView list = view as AdapterView;
			WebView web = view as WebView;
			ViewGroup group = list == null && web == null ? view as ViewGroup : null;
			bool shown = name != null || group == null;
			if (shown)
			{
				string shows = Shows(view);
				Line(text, depth, (name ?? view.GetType().Name) + (shows.Length > 0 ? ": " + shows : ""));
			}
			int inner = shown ? depth + 1 : depth;
			if (list != null && list.Adapter != null)
			{
				// a sticky-header list shows its section's header above the section's first row
				var headers = list.Adapter as com.refractored.components.stickylistheaders.IStickyListHeadersAdapter;
				for (int i = 0; i < list.Adapter.Count; i++)
				{
					if (headers != null && (i == 0 || headers.GetHeaderId(i) != headers.GetHeaderId(i - 1)))
						Line(text, inner, "header: " + RowText(headers.GetHeaderView(i, null, list)));
					Line(text, inner, i + (list is AbsSpinner && i == list.SelectedItemPosition ? "*" : "") + ": " + RowText((list is Gallery ? list.GetChildAt(i) : null) ?? list.Adapter.GetView(i, null, list)));
				}
				// a gallery shows its selected item whole
				if (list is Gallery && list.SelectedView != null)
					Render(text, list.SelectedView, inner);
			}
			else if (web != null && web.Page != null)
			{
				Line(text, inner, web.Page.Content == null ? "(no page)" : "text: " + Shorten(PageText(web.Page.Content)));
				foreach (string link in Links(web.Page))
					Line(text, inner, "link: " + link);
				foreach (WebView.Load script in web.Loads.Where(l => l.Script != null && l.Number > s_scriptMark))
					Line(text, inner, "script: " + Shorten(OneLine(script.Script)));
			}
			else if (group != null)
			{
				foreach (View child in Children(group))
					Render(text, child, inner);
			}
		}

		static string Shows(View view)
		{
			CheckBox check = view as CheckBox;
			TextView label = view as TextView;
			ImageView image = view as ImageView;
			WebView web = view as WebView;
			if (check != null)
				return (check.Checked ? "[x] " : "[ ] ") + OneLine(check.Text);
			if (label != null)
				return OneLine(label.Text);
			if (image != null && image.ImageResourceId != 0)
				return "@drawable/" + Content.Res.Resources.NameOf("Drawable", image.ImageResourceId);
			if (image != null && image.ImageBitmap != null)
				return image.ImageBitmap.SourcePath ?? "bitmap " + image.ImageBitmap.Width + "x" + image.ImageBitmap.Height;
			if (image != null && image.Drawable is Graphics.Drawables.ResourceDrawable resource)
				return "@drawable/" + resource.Name;
			if (image != null && image.Drawable != null)
				return image.Drawable.GetType().Name;
			if (web != null && web.Url != null)
				return web.Url + (web.Title == null ? "" : " \"" + web.Title + "\"");
			return "";
		}

		/// <summary>A list row's visible texts (web views' page text included) on one line, then its pictures from files and resources.</summary>
		static string RowText(View row)
		{
			List<string> parts = new List<string>();
			CollectTexts(row, parts);
			parts.AddRange(Visible(row).OfType<ImageView>().Where(i => i.ImageResourceId != 0 || i.ImageBitmap != null && i.ImageBitmap.SourcePath != null).Select(Shows));
			return string.Join(" | ", parts);
		}

		static void CollectTexts(View view, List<string> parts)
		{
			if (view.Visibility != ViewStates.Visible)
				return;
			TextView label = view as TextView;
			WebView web = view as WebView;
			ViewGroup group = view as ViewGroup;
			if (label != null && label.Text.Length > 0)
				parts.Add(OneLine(label.Text));
			else if (web != null && web.Page != null && web.Page.Content != null)
				parts.Add(Shorten(PageText(web.Page.Content)));
			else if (group != null && !(view is AdapterView))
				foreach (View child in Children(group))
					CollectTexts(child, parts);
		}

		/// <summary>The children on screen: a drawer layout's drawers (the children after its content) only when open.</summary>
		static IEnumerable<View> Children(ViewGroup group)
		{
			DrawerLayout drawers = group as DrawerLayout;
			for (int i = 0; i < group.ChildCount; i++)
			{
				View child = group.GetChildAt(i);
				if (drawers == null || i == 0 || drawers.IsDrawerOpen(child))
					yield return child;
			}
		}

		static string IdName(View view)
		{
			return view.Id == 0 ? null : Content.Res.Resources.NameOf("Id", view.Id);
		}

		static string PageText(string html)
		{
			string text = Regex.Replace(html, @"<(script|style|head)\b.*?</\1\s*>", " ", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", " "));
			return Regex.Replace(text, @"\s+", " ").Trim();
		}

		/// <summary>The page's links as "url text", urls made absolute against the page's (base) url when it is a web or file url.</summary>
		static IEnumerable<string> Links(WebView.Load page)
		{
			Uri baseUri;
			bool resolve = Uri.TryCreate(page.BaseUrl ?? page.Url, UriKind.Absolute, out baseUri)
				&& (baseUri.Scheme == Uri.UriSchemeHttp || baseUri.Scheme == Uri.UriSchemeHttps || baseUri.Scheme == Uri.UriSchemeFile);
			foreach (Match link in Regex.Matches(page.Content ?? "", @"<a\b([^>]*)>(.*?)</a\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
			{
				Match href = Regex.Match(link.Groups[1].Value, @"\bhref\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))", RegexOptions.IgnoreCase);
				if (!href.Success)
					continue;
				string url = WebUtility.HtmlDecode(href.Groups[1].Value + href.Groups[2].Value + href.Groups[3].Value);
				Uri absolute;
				if (resolve && Uri.TryCreate(baseUri, url, out absolute))
					url = absolute.AbsoluteUri;
				string label = PageText(link.Groups[2].Value);
				yield return label.Length > 0 ? url + " " + label : url;
			}
		}

		static string OneLine(string text)
		{
			return Regex.Replace(text ?? "", @"\s*[\r\n]+\s*", " / ").Trim();
		}

		static string Shorten(string text)
		{
			return text.Length > 300 ? text.Substring(0, 300) + "..." : text;
		}

		static void Line(StringBuilder text, int depth, string line)
		{
			text.Append(' ', depth * 2).AppendLine(line);
		}

		#endregion

		#region The user's touches

		/// <summary>Taps a button of the dialog on top by its text, or else the visible view with that id name; as a touch does, the click goes up to the first view that takes it.</summary>
		public static void Tap(string name)
		{
			AlertDialog alert = TopDialog as AlertDialog;
			if (alert != null && alert.Buttons.Values.Contains(name))
			{
				DialogButtonType which = alert.Buttons.First(b => b.Value == name).Key;
				Command(() => alert.Click(which));
				return;
			}
			View view = Find(name);
			Command(() =>
			{
				View target = view;
				while (target != null && !target.PerformClick())
					target = target.Parent;
			});
		}

		/// <summary>Taps a row of the list (or spinner, gallery) with that id name, or of the first list inside that view: a spinner selects it, a gallery selects and clicks it.</summary>
		public static void PickRow(string name, int position)
		{
			AdapterView list = ListNamed(name, position);
			Command(() =>
			{
				View row = list.Adapter.GetView(position, null, list);
				if (list is AbsSpinner)
					list.SetSelection(position);
				if (!(list is Spinner))
					list.PerformItemClick(row, position, list.Adapter.GetItemId(position));
			});
		}

		public static void LongPressRow(string name, int position)
		{
			AdapterView list = ListNamed(name, position);
			Command(() => list.PerformItemLongClick(list.Adapter.GetView(position, null, list), position, list.Adapter.GetItemId(position)));
		}

		/// <summary>Types into the text field with that id name: its text becomes the given text.</summary>
		public static void Type(string name, string text)
		{
			EditText field = Find(name) as EditText ?? throw new ArgumentException(name + " is not a text field");
			Command(() => field.Text = text);
		}

		/// <summary>Presses the menu key: the activity fills a new options menu; returns its items' titles in order (none when it shows no menu).</summary>
		public static IList<string> Menu()
		{
			Activity activity = CurrentActivity ?? throw new InvalidOperationException("No activity is open");
			OptionsMenu menu = new OptionsMenu();
			bool shows = false;
			Command(() => shows = activity.OnCreateOptionsMenu(menu));
			s_menu = shows ? menu : null;
			s_menuOwner = activity;
			return shows ? menu.Items.OrderBy(i => i.Order).Select(i => i.Title).ToList() : new List<string>();
		}

		/// <summary>Chooses an item of the menu that <see cref="Menu"/> opened on the current activity.</summary>
		public static void ChooseMenuItem(string title)
		{
			Activity activity = CurrentActivity;
			OptionsMenuItem item = s_menu == null || s_menuOwner != activity ? null : s_menu.Items.FirstOrDefault(i => i.Title == title);
			if (item == null)
				throw new ArgumentException("No open menu has an item " + title);
			s_menu = null;
			Command(() => activity.OnOptionsItemSelected(item));
		}

		/// <summary>Taps a link in the web view with that id name.</summary>
		public static void FollowLink(string name, string url)
		{
			WebView web = Find(name) as WebView ?? throw new ArgumentException(name + " is not a web view");
			Command(() => web.Follow(url));
		}

		/// <summary>
		/// Calls a method of a JavaScript interface of the web view with that id name as its page's script would: the method by its
		/// [Export] name (or its own), with text arguments, on a worker thread as Android's JavaBridge thread. Returns its result as text.
		/// </summary>
		public static string CallJs(string name, string interfaceName, string method, params string[] args)
		{
			WebView web = Find(name) as WebView ?? throw new ArgumentException(name + " is not a web view");
			Java.Lang.Object target;
			if (!web.JavascriptInterfaces.TryGetValue(interfaceName, out target))
				throw new ArgumentException(name + " has no JavaScript interface " + interfaceName);
			MethodInfo called = target.GetType().GetMethods().FirstOrDefault(m => m.GetParameters().Length == args.Length
				&& (m.GetCustomAttribute<Java.Interop.ExportAttribute>() is Java.Interop.ExportAttribute export ? export.Name : m.Name) == method);
			if (called == null)
				throw new ArgumentException(interfaceName + " has no method " + method + " taking " + args.Length + " arguments");
			object[] values = called.GetParameters().Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
			object result = null;
			s_toastMark = Toast.Shown.Count;
			s_scriptMark = WebView.Recorded;
			RunInBackground(Task.CompletedTask, () => result = called.Invoke(target, BindingFlags.DoNotWrapExceptions, null, values, null));
			RunUntilIdle();
			return result == null ? null : result.ToString();
		}

		static void Command(Action action)
		{
			s_toastMark = Toast.Shown.Count;
			s_scriptMark = WebView.Recorded;
			Post(action);
			RunUntilIdle();
		}

		/// <summary>The visible view with that id name (a view with none: its type name, as the screen shows it) on the dialog on top, else on the current activity; else the first one in a row of a list there.</summary>
		static View Find(string name)
		{
			Dialog dialog = TopDialog;
			if (dialog == null && CurrentActivity == null)
				throw new InvalidOperationException("No activity is open");
			View root = dialog != null ? dialog.Window.DecorView : CurrentActivity.Window.DecorView;
			View found = Visible(root).FirstOrDefault(v => (IdName(v) ?? v.GetType().Name) == name) ?? Visible(root).OfType<AdapterView>().Where(l => l.Adapter != null)
				.SelectMany(l => Enumerable.Range(0, l.Adapter.Count).Select(i => l.Adapter.GetView(i, null, l))).SelectMany(Visible).FirstOrDefault(v => IdName(v) == name);
			if (found == null)
				throw new ArgumentException("No visible view " + name + " on the screen");
			return found;
		}

		static IEnumerable<View> Visible(View view)
		{
			if (view.Visibility != ViewStates.Visible)
				yield break;
			yield return view;
			ViewGroup group = view as ViewGroup;
			if (group != null)
				foreach (View child in Children(group))
					foreach (View inner in Visible(child))
						yield return inner;
		}

		static AdapterView ListNamed(string name, int position)
		{
			View view = Find(name);
			AdapterView list = view as AdapterView ?? Visible(view).OfType<AdapterView>().FirstOrDefault();
			if (list == null || list.Adapter == null)
				throw new ArgumentException(name + " shows no list");
			if (position < 0 || position >= list.Adapter.Count)
				throw new ArgumentOutOfRangeException(nameof(position), name + " has " + list.Adapter.Count + " rows");
			return list;
		}

		#endregion
	}
}
