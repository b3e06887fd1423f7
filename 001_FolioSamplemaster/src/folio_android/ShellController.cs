/*
 * Adapts the shell controller for Android. On a theme change it copies the theme colors and the
 * dashboard's background darkness into the shared Norralor.Resources values. The status popup and
 * command bar do nothing visible, while the progress popup shows a platform ProgressDialog. Each
 * call to the popup getters or to the two properties creates a new object, so a progress dialog
 * can only be hidden through the instance that showed it.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

using Cymetra;
using Cymetra.Interfaces;
using Cymetra.UI;

using Norralor;
using Norralor.Models;

namespace folio_android
{
	public class ShellController : Cyvetix.Folio.Controllers.ShellController
	{
		public ShellController()
			: base()
		{
		}

        public override void OnThemeChanged(Cyvetix.Folio.Api.Theme theme)
		{
			// Base handling runs first; a null theme then leaves every shared color unchanged.
			base.OnThemeChanged(theme);

            if(theme != null)
            {
                Norralor.Resources.ColorCaption = theme.Options.GetAsColor("caption-color", Cymetra.UI.Color.DarkGray);
                Norralor.Resources.ColorSelectorBackground = theme.Options.GetAsColor("toolbar-color", Cymetra.UI.Color.DarkGray);
                Norralor.Resources.ColorMenuTitle = Norralor.Resources.ColorCaption;
                Norralor.Resources.ColorStatus = theme.Options.GetAsColor("status-color", Cymetra.UI.Color.DarkGray);

                Norralor.Resources.ColorBackground = theme.Background.Color;

                // Darkness comes from the dashboard's options, not the theme, and is divided by 10
                // to give the overlay alpha: 4 gives black at 0.4f, and the default 0 gives alpha
                // 0.
                int iOpacity = Globals.Dashboard.Options.GetAsInt("background-darkness", 0);
                Norralor.Resources.ColorHomeOverlay = Cymetra.UI.Color.FromRGBA(0, 0, 0, iOpacity/10.0f);
            }
        }

        public override Cymetra.Interfaces.IPopupProgress GetNewProgressPopup()
    {
            return new DummyPopupProgress(); ;
    }

        public override Cymetra.Interfaces.IPopupProgress GetCurrentProgressPopup()
    {
            return new DummyPopupProgress(); ;
    }

        public override Cymetra.Interfaces.IToolbar CommandBar
        {
            get
            {
                return new DummyCommandBar(); ;
            }
        }

        public override Cymetra.Interfaces.IPopupStatus StatusPopup
        {
            get
            {
                return new DummyPopupStatus(); ;
            }
        }

    }

    public class DummyPopupStatus : IPopupStatus
	{
		public void Hide(bool animate)
		{
		}

		public void Show(string s, IconType iconType, int i)
		{
		}

		public void Show(string s, IconType iconType)
		{
		}

		public void Show(string s, int i)
		{
		}

		public void Show(string s)
		{
		}

		public void ShowCreated(string s)
		{
		}

		public void ShowAction(string s)
		{
		}

		public void ShowFailed(string s)
		{
		}

		public void ShowSuccess(string s)
		{
		}
	}

    /// <summary>
    /// Wraps at most one ProgressDialog per instance: m_pd holds the dialog being shown and is null
    /// when none is showing or when showing failed.
    /// </summary>
    public class DummyPopupProgress : IPopupProgress
	{
		private ProgressDialog m_pd = null;

		public string TitleText
		{
			get;
			set;
		}

		public string DetailText
		{
			get;
			set;
		}

		public void Show(bool animate)
		{
			Console.WriteLine("Entering ShellController:Show()");

			// Hiding first dismisses any dialog this instance already shows, so repeated Show
			// calls never stack dialogs.
			Hide(false);

			try
			{
                // Without a TitleText the fixed "Working...please wait" message is used;
                // DetailText and Progress are not passed to the dialog.
                if (TitleText != null)
                {
                    m_pd = ProgressDialog.Show(App.Current, null, TitleText);
                }
                else
                    m_pd = ProgressDialog.Show(App.Current, null, "Working...please wait");
            }
			catch (Exception e)
			{
				m_pd = null;
			}

		}
		public bool IsVisible
		{
			get
			{
				return m_pd != null ? true : false;
			}
		}
		public void Show(Context context, bool animate)
		{
			Console.WriteLine("Entering ShellController:Show()");

			Hide(false);

			try
			{
				if (TitleText != null)
				{
					m_pd = ProgressDialog.Show(context, null, TitleText);
				}
				else
					m_pd = ProgressDialog.Show(context, null, "Working...please wait");
			}
			catch (Exception e)
			{
				m_pd = null;
			}

		}
		public void Hide(bool animate)
		{
			Console.WriteLine("Entering ShellController:Hide()");
			// On both paths m_pd ends up null, so IsVisible turns false even if Dismiss throws.
			if (m_pd != null)
			{
				try
				{
					m_pd.Dismiss();
                    m_pd = null;
				}
				catch (Exception e)
				{
                    Android.Util.Log.Debug("Vanity", "Exception: " + e.Message);
                    m_pd = null;
				}

			}
		}


		public float Progress
		{
			get;
			set;
		}

		public PopupProgressMode Mode
		{
			get;
			set;
		}

		/// <summary>
		/// Runs the action synchronously on the calling thread without showing any dialog.
		/// </summary>
		public void ShowWhileExecuting(Action method, bool animated)
		{
			if (method != null)
				method();
		}

		public void ShowWhileExecutingEx(Action method, Action finishedMethod, bool animated)
		{
			// Shows the dialog on the main thread, runs the action on a worker thread, then hides
			// the dialog and calls finishedMethod in the completion callback.
			Threading.InvokeOnMainThread( () => {
				Show(animated);
				Threading.InvokeOnWorkerThread( () => {
					if (method != null)
						method();
				}, () => {
					Hide(animated);
					finishedMethod();
				} );
			} );
		}
	}

	/// <summary>
	/// SetItems and ClearItems ignore their input and nothing adds to the private static list, so
	/// Items always returns an empty array.
	/// </summary>
	class DummyCommandBar : IToolbar
	{
		private static System.Collections.Generic.List<ToolbarButton> _items = new System.Collections.Generic.List<ToolbarButton>();

		public void SetItems(ToolbarButton[] items, bool animate)
		{
			
		}

		public void ClearItems()
		{
			
		}

		public ToolbarButton[] Items
		{
			get
			{
				return _items.ToArray();
			}
		}
	}

}
