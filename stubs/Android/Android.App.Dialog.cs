// Stand-in for Android.App's dialogs (no Android device here): dialogs that keep their content, texts and buttons, and show on top of their activity's screen.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.App
{
	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		Window m_window;

		public Dialog(Context context) : this(context, 0)
		{
		}

		public Dialog(Context context, int themeResId)
		{
			Context = context;
			ThemeResId = themeResId;
			Cancelable = true;
		}

		public Context Context { get; private set; }
		public int ThemeResId { get; private set; }
		public bool Cancelable { get; private set; }
		public bool IsShowing { get; private set; }

		/// <summary>The dialog's window; its decor view holds the content.</summary>
		public virtual Window Window
		{
			get
			{
				if (m_window == null)
					m_window = new Window(Context);
				return m_window;
			}
		}

		public virtual void SetContentView(int layoutResID)
		{
			SetContentView(((LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService)).Inflate(layoutResID, null));
		}

		public virtual void SetContentView(View view)
		{
			ViewGroup content = (ViewGroup)Window.DecorView;
			content.RemoveAllViews();
			content.AddView(view);
		}

		public View FindViewById(int id)
		{
			return Window.DecorView.FindViewById(id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return Window.DecorView.FindViewById<T>(id);
		}

		public void SetCancelable(bool flag)
		{
			Cancelable = flag;
		}

		/// <summary>The activity whose screen the dialog shows on while it is showing.</summary>
		internal Activity Owner;

		/// <summary>Puts the dialog on top of its activity's screen (the current activity when made with another context).</summary>
		public virtual void Show()
		{
			IsShowing = true;
			Host.ShowDialog(this);
		}

		public void Dismiss()
		{
			IsShowing = false;
			Host.DismissDialog(this);
		}
	}

	public class AlertDialog : Dialog
	{
		readonly Dictionary<DialogButtonType, string> m_buttonTexts = new Dictionary<DialogButtonType, string>();
		readonly Dictionary<DialogButtonType, Action<int>> m_buttonActions = new Dictionary<DialogButtonType, Action<int>>();

		protected AlertDialog(Context context) : base(context)
		{
		}

		public string Title { get; private set; }
		public string Message { get; private set; }
		public int IconId { get; private set; }
		public View View { get; private set; }

		/// <summary>The buttons set (positive, negative, neutral) and their texts.</summary>
		public IDictionary<DialogButtonType, string> Buttons
		{
			get { return m_buttonTexts; }
		}

		/// <summary>Presses a button: runs its handler, then the dialog goes away as Android's do.</summary>
		public void Click(DialogButtonType which)
		{
			Action<int> action;
			if (m_buttonActions.TryGetValue(which, out action) && action != null)
				action((int)which);
			Dismiss();
		}

		public void SetTitle(string title)
		{
			Title = title;
		}

		public void SetMessage(string message)
		{
			Message = message;
		}

		public void SetIcon(int resId)
		{
			IconId = resId;
		}

		public void SetView(View view)
		{
			View = view;
			SetContentView(view);
		}

		void SetButton(DialogButtonType which, string text, Action<int> action)
		{
			m_buttonTexts[which] = text;
			m_buttonActions[which] = action;
		}

		void SetButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
		{
			SetButton(which, text, handler == null ? null : (Action<int>)(button => handler(this, new DialogClickEventArgs(button))));
		}

		public void SetButton(string text, EventHandler<DialogClickEventArgs> handler)
		{
			SetButton(DialogButtonType.Positive, text, handler);
		}

		public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler)
		{
			SetButton(DialogButtonType.Negative, text, handler);
		}

		public void SetButton(int whichButton, string text, IDialogInterfaceOnClickListener listener)
		{
			SetButton((DialogButtonType)whichButton, text, listener == null ? null : (Action<int>)(button => listener.OnClick(this, button)));
		}

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog m_dialog;

			public Builder(Context context)
			{
				// The builder writes straight into this one dialog, so Create returns the same
				// dialog on every call, and setters called after Create still change it, unlike
				// Android, where each create() builds a new AlertDialog from the builder's stored
				// settings.
				m_dialog = new AlertDialog(context);
			}

			public Builder SetTitle(string title)
			{
				m_dialog.SetTitle(title);
				return this;
			}

			public Builder SetTitle(int titleId)
			{
				m_dialog.SetTitle(m_dialog.Context.Resources.GetString(titleId));
				return this;
			}

			public Builder SetMessage(string message)
			{
				m_dialog.SetMessage(message);
				return this;
			}

			public Builder SetIcon(int iconId)
			{
				m_dialog.SetIcon(iconId);
				return this;
			}

			public Builder SetView(View view)
			{
				m_dialog.SetView(view);
				return this;
			}

			public Builder SetCancelable(bool cancelable)
			{
				m_dialog.SetCancelable(cancelable);
				return this;
			}

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				m_dialog.SetButton(DialogButtonType.Positive, text, handler);
				return this;
			}

			public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler)
			{
				return SetPositiveButton(m_dialog.Context.Resources.GetString(textId), handler);
			}

			public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler)
			{
				m_dialog.SetButton(DialogButtonType.Negative, m_dialog.Context.Resources.GetString(textId), handler);
				return this;
			}

			public AlertDialog Create()
			{
				return m_dialog;
			}

			/// <summary>
			/// Shows that same single dialog instead of creating a fresh one, as Android's show()
			/// does through create().
			/// </summary>
			public AlertDialog Show()
			{
				m_dialog.Show();
				return m_dialog;
			}
		}
	}

	public class ProgressDialog : AlertDialog
	{
		public ProgressDialog(Context context) : base(context)
		{
		}

		/// <summary>
		/// Cancelable stays true here, while Android's three-argument ProgressDialog.show makes the
		/// dialog not cancelable.
		/// </summary>
		public static ProgressDialog Show(Context context, string title, string message)
		{
			ProgressDialog dialog = new ProgressDialog(context);
			dialog.SetTitle(title);
			dialog.SetMessage(message);
			dialog.Show();
			return dialog;
		}
	}
}
