using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using folio_android.Adapters;
using folio_android.Controls;
using Cyvetix;
using Cyvetix.Folio;
using Cyvetix.Folio.Api;
using Cymetra;
using Norralor;
using Norralor.Models;
using Norralor.Services;
using ZXing.Mobile;
using Console = System.Console;
using Exception = System.Exception;
using Math = System.Math;
using Uri = System.Uri;
using Result = Android.App.Result;
using ZXing;

namespace folio_android.Activities
{
    /// <summary>
    /// Fixed to portrait. Implements IDialogInterfaceOnClickListener so that the progress dialog's
    /// Cancel button can call back into OnClick.
    /// </summary>
    [Activity (Label = "Punchcards", ScreenOrientation = ScreenOrientation.Portrait, Theme="@style/Theme.Splash")]			
    public class PunchcardsActivity : BaseModuleViewController, IDialogInterfaceOnClickListener
    {
        /// <summary>
        /// Parameterless constructor, used when Android creates the activity itself.
        /// </summary>
        public PunchcardsActivity()
        {
        }
        
        /// <summary>
        /// Passes the module to the base controller; the Module property used throughout this class
        /// comes from there.
        /// </summary>
        public PunchcardsActivity(Cyvetix.Folio.Api.Module module) : base (module)
        {
        }
        
        /// <summary>
        /// Set true only when a punch completes a card. Back and left-nav exits report Result.Ok
        /// when it is set and Result.Canceled otherwise.
        /// </summary>
        private bool m_bLoggedIn;
        /// <summary>
        /// The progress dialog currently shown: first the download notice, then the 'Retrieving
        /// your cards' dialog. It is set to null after dismissal in OnClick and ShowPunchcardData.
        /// </summary>
        private ProgressDialog m_pd;
        /// <summary>
        /// Read from the camera-flash system feature when the activity is created.
        /// </summary>
        private bool m_bHasFlash = false;
        /// <summary>
        /// True while the punchcard package installs on a worker thread. Back, left-nav,
        /// email-dialog and progress-cancel exits all return early while it is set.
        /// </summary>
        private bool m_bIsLoading = false;
        /// <summary>
        /// Tracks whether the activity is between OnResume and OnPause, so that package updates
        /// know whether they can reload now.
        /// </summary>
        private bool m_bIsActive = false;
        /// <summary>
        /// Starts true so the first OnResume loads the cards. Packages_UpdatesChanged sets it again
        /// when an update arrives while the activity is paused.
        /// </summary>
        private bool m_bDataIsDirty = true;

        protected override void OnCreate (Bundle bundle)
        {
            OnCreate (bundle, Resource.Layout.Punchcards, null, Resource.Drawable.header_home, false, true);
            _itemsLoaded = true; // loaded by OnResume below, once (a second load starts a second part install)

            // Styles the dot page indicator under the gallery: white dots, cell size 11, no text.
            FindViewById<ViewPageIndicator> (Resource.Id.gallery_indicator).SetBackgroundColor (Norralor.Resources.ColorSelectorBackground);
            FindViewById<ViewPageIndicator> (Resource.Id.gallery_indicator).DotColor = Color.White;
            FindViewById<ViewPageIndicator> (Resource.Id.gallery_indicator).DisplayText = false;
            FindViewById<ViewPageIndicator> (Resource.Id.gallery_indicator).CellSize = 11;

            // Left navigation is ignored during an install. It closes the punch menu if that is
            // open; otherwise it leaves with a result that reflects m_bLoggedIn.
            FindViewById (Resource.Id.left_nav).Click+= (System.Object o, EventArgs s) =>
            {
                if (m_bIsLoading)
                {
                    return;
                }
                if (FindViewById (Resource.Id.punchmenu_button).Visibility == ViewStates.Visible)
                {
                    // punch button is open
                    TogglePunchMenu (null, null);
                }
                else
                {
                    if (m_bLoggedIn)
                    {
                        SetResult (Result.Ok);
                    }
                    else
                    {
                        SetResult (Result.Canceled);
                    }
                    Finish ();
                }
                
            };

            FindViewById<ImageView> (Resource.Id.refresh_nav).Click+= RefreshButton_Click;

            FindViewById<OneScrollGallery> (Resource.Id.punchcards_gallery).ItemSelected+= PunchcardsGallery_ItemSelected;
            // Both the punch button and its arrow open or close the same popup menu.
            FindViewById<Button> (Resource.Id.punch_button).Click+= TogglePunchMenu;
            FindViewById<ImageView> (Resource.Id.punch_button_arrow).Click+= TogglePunchMenu;

            // handle submenu item clicks
            FindViewById<PopupMenuList> (Resource.Id.punchmenu_button).ItemClick = PunchMenuItemSelected;

            // Cards cannot be fetched without a stored email, so a prompt is shown first.
            // OnLoadItems does nothing until an email exists, and a successful prompt calls it
            // directly.
            if (!AppManager.Users.CurrentUser.HasValue ("email"))
            {

                // Title and message come from module options, with built-in fallbacks when an
                // option is missing or empty.
                var sTitle = Module.Options.GetAsString ("title", "");
                if (String.IsNullOrEmpty (sTitle))
                {
                    sTitle = "Punch Cards";
                }
                var sMessage = Module.Options.GetAsString ("va-email-prompt", "");
                if (String.IsNullOrEmpty (sMessage))
                {
                    sMessage = "Your email address is required to use punch cards at this business.";
                }
                var emailDialog = new EmailDialog (this);
                emailDialog.ShowDialog (sTitle, sMessage, new Action<bool> ((bSuccess) => {
                    // Declining the prompt closes the screen as Canceled, unless an install is
                    // still running.
                    if (bSuccess == false)
                    {
                        if (m_bIsLoading)
                        {
                            return;
                        }
                        SetResult (Result.Canceled);
                        Finish ();
                        return;
                    }
                    // Persists the user record, which now holds the email, before the cards are
                    // loaded.
                    new Cyvetix.Folio.Stores.Users().Update (AppManager.Users.CurrentUser);
                    OnLoadItems ();
                }), null);
            }

            // The menu offers 'Scan Code' only on devices with a camera.
            var hasCamera = PackageManager.HasSystemFeature ("android.hardware.camera");
            m_bHasFlash = PackageManager.HasSystemFeature ("android.hardware.camera.flash");

            // Menu order matters. Position 0 is the prompt line, which PunchMenuItemSelected
            // ignores, and that method matches the other entries by their text. On a device
            // without a camera the list is prompt, Enter PIN, Cancel.
            var punch_options = new List<string>();
            punch_options.Add ("~How would you like to punch this card?");
            punch_options.Add ("Enter PIN");
            if (hasCamera)
            {
                punch_options.Add ("Scan Code");
            }
            punch_options.Add ("Cancel");

            var new_options = punch_options.ToArray();

            FindViewById<PopupMenuList> (Resource.Id.punchmenu_button).Items = new_options;

            // Tapping the menu itself also toggles it, so choosing any entry, including Cancel,
            // closes it.
            FindViewById<PopupMenuList> (Resource.Id.punchmenu_button).Click+= TogglePunchMenu;

            Norralor.Logging.LogAction (LoggingActionEnum.PunchcardsView, "");
        }

        /// <summary>
        /// Runs on package updates. It reloads at once when the screen is visible; otherwise it
        /// marks the data dirty so that OnResume reloads it.
        /// </summary>
        public override void Packages_UpdatesChanged (object sender, EventArgs e)
        {
            if (m_bIsActive)
            {
                OnLoadItems ();
            }
            else
            {
                m_bDataIsDirty = true;
            }
        }

        /// <summary>
        /// Handles the Cancel button of the 'Retrieving your cards' dialog set up in Init. It
        /// closes the dialog and leaves the screen, unless an install is in progress.
        /// </summary>
        public void OnClick(IDialogInterface dialog, int which)
        {
            if (m_pd!=null)
            {
                m_pd.Dismiss ();
                m_pd = null;
            }
            if (m_bIsLoading)
            {
                return;
            }
            Finish ();
        }
			
        /// <summary>
        /// Back steps out one layer at a time: first the email container, then the open punch menu,
        /// and only then the activity itself, with the result set from m_bLoggedIn. Nothing happens
        /// during an install.
        /// </summary>
        public override void OnBackPressed()
        {
            if (m_bIsLoading)
            {
                return;
            }
            if (FindViewById (Resource.Id.email_container).Visibility == ViewStates.Visible)
            {
                FindViewById (Resource.Id.email_container).Visibility = ViewStates.Gone;
                return;
            }

            if (FindViewById (Resource.Id.punchmenu_button).Visibility == ViewStates.Visible)
            {
                // punch button is open
                TogglePunchMenu (null, null);
                return;
            }

            if (m_bLoggedIn)
            {
                SetResult (Result.Ok);
            }
            else
            {
                SetResult (Result.Canceled);
            }
            Finish ();
        }

        /// <summary>
        /// The hardware menu key toggles the punch menu; returning false keeps Android's own
        /// options menu from showing.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            TogglePunchMenu (null, null);
            return false;
        }

        /// <summary>
        /// Keeps the adapter's current position, the indicator page and the punch button text in
        /// step with the card the user swiped to.
        /// </summary>
        void PunchcardsGallery_ItemSelected (object sender, AdapterView.ItemSelectedEventArgs e)
        {
            ((PunchcardAdapter)FindViewById<Gallery> (Resource.Id.punchcards_gallery).Adapter).CurrentPosition = e.Position;
            FindViewById<ViewPageIndicator> (Resource.Id.gallery_indicator).CurrentPage = e.Position;

            var currentCard = ((PunchcardAdapter)FindViewById<Gallery> (Resource.Id.punchcards_gallery).Adapter)[e.Position];
            UpdateMenuForCard (currentCard);
        }

        /// <summary>
        /// Sets the punch button to 'Punch Card' for an open card, otherwise to 'Redeem Reward' for
        /// a redeemable one. A card that is neither gets empty text, and the button and arrow are
        /// hidden. Invisible rather than Gone keeps their space in the layout. A null card changes
        /// nothing.
        /// </summary>
        public void UpdateMenuForCard (Punchcard card)
        {
            if (card == null)
            {
                return;
            }
            var sMenuText = "";

            if (card.IsOpen)
            {
                sMenuText = "Punch Card";
            }
            else if (card.IsRedeemable)
            {
                sMenuText = "Redeem Reward";
            }
            FindViewById<Button> (Resource.Id.punch_button).Text = sMenuText;
            if (sMenuText.Length == 0)
            {
                FindViewById (Resource.Id.punch_button).Visibility = ViewStates.Invisible;
                FindViewById (Resource.Id.punch_button_arrow).Visibility = ViewStates.Invisible;
            }            
            else
            {
                FindViewById (Resource.Id.punch_button).Visibility = ViewStates.Visible;
                FindViewById (Resource.Id.punch_button_arrow).Visibility = ViewStates.Visible;
            }
        }

        void RefreshButton_Click (object sender, EventArgs e)
        {
            OnLoadItems ();
        }
			
        /// <summary>
        /// Reloads only when the data is marked dirty. The flag is cleared after the call returns,
        /// and for an install that call only starts the work.
        /// </summary>
        protected override void OnResume ()
        { 
            base.OnResume ();
            m_bIsActive = true;
            if (m_bDataIsDirty)
            {
                OnLoadItems ();
                m_bDataIsDirty = false;
            }
        }
        protected override void OnPause ()
        { 
            base.OnPause ();
            m_bIsActive = false;
        } 

        /// <summary>
        /// Does nothing without an email. For a multi-part shell package whose punchcard part is
        /// not yet installed, it shows a non-cancelable download dialog and installs the part on a
        /// worker thread. It then reparses the module items and runs Init on the UI thread; the
        /// early return keeps Init from running before the install. When the part is already
        /// installed the items are reparsed at once, and a single-part package goes straight to
        /// Init.
        /// </summary>
        public override void OnLoadItems ()
        {
			if (AppManager.Users.CurrentUser.HasValue ("email"))
			{
				Android.Util.Log.Debug ("Vanity", "Punchcards: Email address present");
				if (AppManager.Packages.IsMultiPartPackage (AppManager.Config.ShellPackageKey))
				{
					Android.Util.Log.Debug ("Vanity", "This is a multi part package");
					if (!AppManager.Packages.IsPackageTypeInstalled (AppManager.Config.ShellPackageKey, Cyvetix.Ios.PackageManager.PackageType.Punchcards))
					{
						Android.Util.Log.Debug ("Vanity", "The package has NOT yet been installed");
						Toast.MakeText (this, "Downloading additional content. This screen will refresh when the download is complete, please wait", ToastLength.Long).Show ();
						m_pd = new ProgressDialog (this);
						m_pd.SetMessage ("Downloading additional content, please wait.");
						m_pd.SetCancelable (false);
						// Show can throw if the window is no longer valid; the install still goes
						// ahead.
						try
						{
							m_pd.Show ();
						}
						catch (Exception){}
						Threading.InvokeOnWorkerThread (() => {
							// check for multipart shell packages here
							m_bIsLoading = true;
							Android.Util.Log.Debug ("Vanity", "Installing punchcard package");
							AppManager.Packages.InstallMultiPartPackage (AppManager.Config.ShellPackageKey, Cyvetix.Ios.PackageManager.PackageType.Punchcards);
						}, () => {
							Module.ParseItems();
							m_bIsLoading = false;
							RunOnUiThread (() => {
								Init();
							});
						});
						return;
					}
					else
					{
						Module.ParseItems();
					}
				}
				Init ();
			}
        }

        /// <summary>
        /// Replaces any download dialog with a 'Retrieving your cards' dialog whose Cancel button
        /// goes to OnClick. It then passes a copy of the module's cards to ShowPunchcardData.
        /// </summary>
        public void Init ()
        {
            if (m_pd != null)
            {
                // The old dialog is kept in a local because m_pd is replaced with the new dialog
                // right after, before the posted dismiss runs.
                ProgressDialog pd = m_pd;
                RunOnUiThread (()=>{
                    try
                    {
                        pd.Dismiss ();
                    }
                    catch (Exception){}
                });
            }
            m_pd = new ProgressDialog (this);
            m_pd.SetMessage ("Retrieving your cards...");
            m_pd.SetCancelable (false);
            m_pd.SetButton ((int)DialogButtonType.Negative, "Cancel", this);
            try
            {
                RunOnUiThread (()=>{
                    m_pd.Show ();
                });
            }
            catch (Exception)
            {
                // If posting the show fails, the screen closes unless an install is running.
                if (m_bIsLoading)
                {
                    return;
                }
                Finish ();
                return;
            }

            List<Punchcard> cards = new List<Punchcard>(); 
            foreach (Punchcard card in Module.Items)
            {
                cards.Add (card);
            }

            ShowPunchcardData (AppManager.Users.CurrentUser.GetValue ("email"), cards);
        }
			
        /// <summary>
        /// Fetches current punch counts for the given card ids on a worker thread and fills the
        /// gallery once the service calls back. Each card in Module.Items with a matching PunchId
        /// gets its status and count updated. Cards without a match keep their previous values.
        /// </summary>
        public void ShowPunchcardData (string sEmail, List<Punchcard> cards)
        {
            Threading.InvokeOnWorkerThread(()=> {
                List<String> punchids = new List<string>();
                foreach (Punchcard card in cards)
                {
                    punchids.Add (card.Id);
                }
                Factory.CreatePunchcardService ().GetPunchCounts (sEmail, punchids.ToArray (), (punchcounts)=>{
                    List<Punchcard> items = new List<Punchcard> ();
                    foreach (Punchcard card in Module.Items)
                    {
                        PunchCount count = punchcounts.Find (o => o.PunchId == card.Id);
                        if (count != null)
                        {
                            card.PunchStatus = count.PunchableStatus;
                            card.LastPunchCount = count.NumPunches;
                        }

                        items.Add (card);
                    }

                    RunOnUiThread(()=>{
                        // The indicator hides when fewer than two cards came back in total,
                        // counted before complete cards are filtered out. Example: three cards,
                        // one of them complete, keep the indicator visible and give it two pages.
                        if (items.Count < 2)
                        {
                            FindViewById (Resource.Id.gallery_indicator).Visibility = ViewStates.Gone;
                        }
                        // Complete cards are never shown. When none are left the user is told, and
                        // the activity finishes once the alert is dismissed.
                        List<Punchcard> punchableCards = items.Where(c=>c.IsComplete == false).ToList();
                        if (punchableCards.Count == 0)
                        {
                            MessageBox.Alert (AppManager.Config.Options.GetAsString ("app-name","").Replace("\\",""), "There are no cards available at this time. Try again later.", (a)=>{
                                Finish();
                            });
                            return;
                        }

                        FindViewById<Gallery> (Resource.Id.punchcards_gallery).Adapter = new PunchcardAdapter (this, punchableCards);
                        FindViewById<ViewPageIndicator> (Resource.Id.gallery_indicator).Pages = punchableCards.Count;
                        FindViewById<ViewPageIndicator> (Resource.Id.gallery_indicator).CurrentPage = 0;
                        // The loading dialog is dismissed only after the gallery is filled; m_pd
                        // is set to null even if Dismiss throws.
                        if (m_pd!=null)
                        {
                            try
                            {
                                m_pd.Dismiss ();
                            }
                            catch (Exception){}
                            finally
                            {
                                m_pd = null;
                            }
                        }
                    });
                });
            }, null);
        }

        /// <summary>
        /// Shows the punch popup when it is hidden and hides it when it is shown. OnBackPressed and
        /// the left nav read the Visible state to decide whether back only closes the menu.
        /// </summary>
        public void TogglePunchMenu (object sender, EventArgs e)
        {
            if (FindViewById (Resource.Id.punchmenu_button).Visibility==ViewStates.Visible)
            {
                FindViewById (Resource.Id.punchmenu_button).Visibility = ViewStates.Gone;
            }
            else
            {
                FindViewById (Resource.Id.punchmenu_button).Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Shows a non-cancelable PIN dialog. OK with a PIN that is blank after trimming does
        /// nothing. Otherwise the selected card is captured and the PIN goes through DoPunch. The
        /// dialog closes when DoPunch reports back, and a failure shows the service's error
        /// message.
        /// </summary>
        public void EnterPIN ()
        {
            LayoutInflater inflater = (LayoutInflater)GetSystemService (LayoutInflaterService);
            View view = inflater.Inflate (Resource.Layout.PinDialog, null);

            AlertDialog.Builder scanModalBuilder = new AlertDialog.Builder (this);
            scanModalBuilder.SetView (view);
            scanModalBuilder.SetCancelable (false);
            AlertDialog dlg = scanModalBuilder.Create ();

            view.FindViewById<Button>  (Resource.Id.popupbutton_enterpin_OK).Click+= (object o, EventArgs s) => {
                string sPIN = view.FindViewById<EditText> (Resource.Id.et_registration_pin).Text.Trim ();
                if (sPIN.Length == 0)
                {
                    return;
                }
                var Card = ((PunchcardAdapter)FindViewById<Gallery> (Resource.Id.punchcards_gallery).Adapter)[FindViewById<OneScrollGallery>(Resource.Id.punchcards_gallery).SelectedItemPosition];
                DoPunch (sPIN, (bSuccess, sErrorMessage) => {
                    dlg.Dismiss ();
                    if (bSuccess == false)
                    {
                        Threading.InvokeOnMainThread (() => {
                            MessageBox.Alert (AppManager.Config.Options.GetAsString ("app-name",""),  sErrorMessage, null);
                        });
                    }
                    else
                    {
                        // On success, a redeemable card gets its gallery item views and the punch
                        // button text refreshed on the main thread.
                        if (Card.IsRedeemable)
                        {
                            Threading.InvokeOnMainThread (() => {
                                ((PunchcardAdapter)FindViewById<Gallery>(Resource.Id.punchcards_gallery).Adapter).NotifyDataSetChanged();
                                UpdateMenuForCard (Card);
                            });
                        }
                    }
                });
            };

            view.FindViewById<Button>  (Resource.Id.popupbutton_enterpin_cancel).Click+= (object o, EventArgs s) => {
                dlg.Dismiss ();
            };

            dlg.Show ();

            // Raises the soft keyboard when the PIN field gains focus; posting delays the call
            // until the view is ready. The RequestFocus call below triggers this once the dialog
            // is shown.
            EditText et = dlg.FindViewById<EditText>(Resource.Id.et_registration_pin);
            et.FocusChange += (ve, h) => {
                et.Post (() => {
                    InputMethodManager imm = (InputMethodManager)GetSystemService (Context.InputMethodService);
                    imm.ShowSoftInput(et, ShowFlags.Implicit);
                });
            };
            dlg.FindViewById<EditText> (Resource.Id.et_registration_pin).RequestFocus ();
        }

        /// <summary>
        /// Punches or redeems the selected card with a typed PIN or a scanned code. It returns
        /// false without calling the callback when the user has no email, and true once the request
        /// has started. The gallery position is read once up front, so the result is applied to
        /// that same slot even if the user swipes in the meantime.
        /// </summary>
        public bool DoPunch (string sPIN, Action<bool, string> callback)
        {
            bool bValue = false;
            if (AppManager.Users.CurrentUser.HasValue ("email"))
            {
                string sEmail = AppManager.Users.CurrentUser.GetValue ("email");
                int iPosition = FindViewById<OneScrollGallery> (Resource.Id.punchcards_gallery).SelectedItemPosition;
                var card = ((PunchcardAdapter)FindViewById<OneScrollGallery> (Resource.Id.punchcards_gallery).Adapter)[iPosition];
                // On success the counts for all module cards are refetched, and callback(true)
                // runs as soon as that request starts, before the new counts arrive. On failure
                // the callback gets the service's error message.
                card.ProcessPunchOrRedeem (sEmail, sPIN, new Action<ProcessPunchResult> ((ppr) => {
                    if (ppr.Succeeded)
                    {
                        List<String> punchids = new List<string>();
                        foreach (Punchcard c in Module.Items)
                        {
                            punchids.Add (c.Id);
                        }
                        Factory.CreatePunchcardService ().GetPunchCounts (sEmail, punchids.ToArray (), (punchcounts) => {
                            PunchCount count = punchcounts.Find (o => o.PunchId == card.Id);
                            if (count != null)
                            {
                                card.PunchStatus = count.PunchableStatus;
                                card.LastPunchCount = count.NumPunches;
                            }

                            RunOnUiThread(() => {
                                Punchcard nextCard = null;
                                // A card that is still incomplete replaces its own slot with the
                                // refreshed data. A completed card's slot is set to null; if the
                                // adapter's Count then reaches zero, the user is told and the
                                // activity finishes as Ok.
                                if (!card.IsComplete)
                                {
                                    ((PunchcardAdapter)FindViewById<Gallery> (Resource.Id.punchcards_gallery).Adapter).SetPunchcardItem (iPosition, card);
                                }
                                else
                                {
                                    ((PunchcardAdapter)FindViewById<Gallery> (Resource.Id.punchcards_gallery).Adapter).SetPunchcardItem (iPosition, null);
                                    if (((PunchcardAdapter)FindViewById<Gallery> (Resource.Id.punchcards_gallery).Adapter).Count <= 0)
                                    {
                                        // need to warn user to go back to dashboard...
                                        MessageBox.Alert (AppManager.Config.Options.GetAsString ("app-name",""),  "There are no more valid cards! Tap OK to return to the dashboard.", null);
                                        
                                        SetResult(Result.Ok);
                                        Finish();
                                        return;
                                    }

                                    // set the gallery back to the first card...
                                    FindViewById<Gallery> (Resource.Id.punchcards_gallery).SetSelection(0);
                                    // Otherwise the gallery returns to the first card, and that
                                    // card becomes nextCard so the button text at the end follows
                                    // it. If it cannot be read, the activity closes as Ok.
                                    try
                                    {
                                        // grab the first one...
                                        nextCard = ((PunchcardAdapter)FindViewById<OneScrollGallery> (Resource.Id.punchcards_gallery).Adapter)[0];
                                    }
                                    catch (Exception)
                                    {
                                        SetResult(Result.Ok);
                                        Finish();
                                    }
                                    // and update the indicator
                                    FindViewById<ViewPageIndicator> (Resource.Id.gallery_indicator).Pages = ((PunchcardAdapter)FindViewById<Gallery> (Resource.Id.punchcards_gallery).Adapter).Count;
                                    FindViewById<ViewPageIndicator> (Resource.Id.gallery_indicator).CurrentPage = 0;
                                    // Only a completed card sets this, so leaving the screen
                                    // afterwards reports Result.Ok.
                                    m_bLoggedIn = true;
                                }
                                
                                // we do need to update the "punches" attribute to reflect the new current number
                                card.Options.Set("punches", card.LastPunchCount.ToString ());
                                
                                // Builds initCard("meta","options") for the card page. Backslashes
                                // are doubled before quotes are escaped, so that each JSON text
                                // fits inside a JavaScript double-quoted string. In the reverse
                                // order, the backslashes added for the quotes would be doubled
                                // again. Example: the text {"k":1} becomes {\"k\":1} inside the
                                // call.
                                string jscript = String.Format("initCard(\"{0}\",\"{1}\");", card.Metadata.ToJSON(Norralor.Resources.ColorCaption).Replace ("\\", "\\\\").Replace ("\"", "\\\""), card.Options.ToJSON(Norralor.Resources.ColorCaption).Replace ("\\", "\\\\").Replace ("\"", "\\\""));
                                
                                // The script goes into the WebView of the selected gallery view,
                                // and only while the card can still be punched or redeemed.
                                var item = FindViewById<OneScrollGallery> (Resource.Id.punchcards_gallery).SelectedView;
                                if (item != null)
                                {
                                    if (card.IsOpen || card.IsRedeemable)
                                    {
                                        Android.Util.Log.Debug ("Vanity", jscript);
                                        item.FindViewById<WebView> (Resource.Id.webView).LoadUrl ("javascript:" + jscript);
                                    }
                                }

                                if (nextCard != null)
                                {
                                    card = nextCard;
                                }

                                UpdateMenuForCard (card);
                            });
                        });
                        callback (true, null);
                    }
                    else
                    {
                        callback (false, ppr.ErrorMessage);
                    }
                }));
                return true;
            }
            return bValue;
        }

        /// <summary>
        /// Position 0 is the prompt line and is ignored. Other choices close the menu and are
        /// matched by their text. 'Cancel' matches neither branch, so it only closes the menu.
        /// </summary>
        public void PunchMenuItemSelected (int iPosition, string sItemText)
        {
            if (iPosition == 0)
            {
                return;
            }
            TogglePunchMenu (null, null);
            if (sItemText.Equals ("Enter PIN"))
            {
                EnterPIN ();
            }
            if (sItemText.Equals ("Scan Code"))
            {
                DoScanner ();
            }
        }

        /// <summary>
        /// Scans a barcode with ZXing.Mobile using a custom overlay, then punches the selected card
        /// with the decoded text as the PIN. Control returns to the menu handler at the await, and
        /// the punch happens when the scan completes.
        /// </summary>
        public async void DoScanner ()
        {
            MobileBarcodeScanner.Initialize (Application);

            MobileBarcodeScanningOptions options = new MobileBarcodeScanningOptions ();
            // Accepted formats are QR plus the common 1D codes listed.
            options.PossibleFormats = new List<BarcodeFormat> () {
                BarcodeFormat.QR_CODE,
                BarcodeFormat.CODE_128,
                BarcodeFormat.CODE_39,
                BarcodeFormat.UPC_A,
                BarcodeFormat.UPC_E
            };

            var scanner = new MobileBarcodeScanner ();
			scanner.CustomOverlay = this.LayoutInflater.Inflate (Resource.Layout.zxingscanner, null);
			scanner.UseCustomOverlay = true;
			var torchButton = scanner.CustomOverlay.FindViewById<Button>(Resource.Id.scannerTorch);

			// The torch button is wired up only when the device reports a flash. Otherwise it is
			// hidden but keeps its place.
			if (PackageManager.HasSystemFeature ("android.hardware.camera.flash"))
			{
				torchButton.Click += (a, c) => {
					scanner.ToggleTorch();
				};		
			}
			else
			{
				torchButton.Visibility = ViewStates.Invisible;
			}

			// The overlay's cancel button uses the same id as the PIN dialog's cancel button. It
			// cancels the scan and releases the scanner.
			var cancelButton = scanner.CustomOverlay.FindViewById<Button>(Resource.Id.popupbutton_enterpin_cancel);
			cancelButton.Click +=  (a, c) => {
				scanner.Cancel();
				MobileBarcodeScanner.Uninitialize(Application);
			};

			var result = await scanner.Scan (options);

            // A null result, as from a cancelled scan, skips the punch; the scanner is released in
            // either case.
            if (result != null)
            {
                string sCode = result.Text;
                int iPosition = FindViewById<OneScrollGallery> (Resource.Id.punchcards_gallery).SelectedItemPosition;
                var card = ((PunchcardAdapter)FindViewById<OneScrollGallery> (Resource.Id.punchcards_gallery).Adapter)[iPosition];
                // Only failures are reported here, because a successful punch updates the screen
                // inside DoPunch. The alert is built here but shown on the UI thread, and any
                // error from Show is swallowed.
                DoPunch (sCode, (bSuccess, sErrorMessage) => {
                    if (bSuccess == false)
                    {
                        AlertDialog.Builder errorBuilder = new AlertDialog.Builder (this);
                        errorBuilder.SetTitle (AppManager.Config.Options.GetAsString ("app-name",""));
                        errorBuilder.SetMessage (sErrorMessage);
                        errorBuilder.SetPositiveButton ("OK", (o2, s2) => { });
                        RunOnUiThread (() => {
                            try
                            {
                                errorBuilder.Show ();
                            }
                            catch (Exception) {}
                        });
                    }
                });
            }
            MobileBarcodeScanner.Uninitialize (Application);
        }
    }
    /// <summary>
    /// WebViewClient for a card page. It keeps every navigation inside the app's own routing and,
    /// once a page loads, initializes it with the card's data.
    /// </summary>
    public class PunchcardWebViewClient : WebViewClient
    {
        /// <summary>
        /// The activity used to start modules, intents and the internal browser.
        /// </summary>
        private Activity m_activity;
        /// <summary>
        /// Card whose data is injected when a page loads; when it is null, pages load without that
        /// data.
        /// </summary>
        private Punchcard m_card;

        public PunchcardWebViewClient (Activity activity, Punchcard card)
        {
            m_activity = activity;
            m_card = card;
        }

        public override bool ShouldOverrideUrlLoading (WebView view, string url)
        {
            base.ShouldOverrideUrlLoading(view, url);

            if (url.Contains ("folio://"))
            {
                string sURL = url;
                if (sURL.StartsWith ("newtab:"))
                {
                    sURL = sURL.Substring (7);
                }
                string sModuleData = sURL.Substring (8);
                string[] dataArray = sModuleData.Split('/');
                if (dataArray.Length > 1 && dataArray[0].Equals ("modules"))
                {
                    var moduleId = dataArray[1];
                    // Any id that starts with 'location' maps to the single module id
                    // va-locations1.
                    if (moduleId.StartsWith ("location"))
                    {
                        moduleId = "va-locations1";
                    }

                    // Looks the id up first as a module Id and then as a module Type; with no
                    // match the link is ignored.
                    var module = AppManager.Content.Shell.Modules.FirstOrDefault (p => p.Id.Equals (moduleId));
                    
                    if (module == null)
                    {
                        module = AppManager.Content.Shell.Modules.FirstOrDefault (p => p.Type.Equals (moduleId));
                    }

                    if (module != null)
                    {
                        Controls.WidgetAndMenuCreator.StartModule (m_activity, module);
                    }
                }
                return true;
            }
            // Links rewritten from target _blank carry this prefix. The rest of the URL goes to an
            // ACTION_VIEW intent so that another app opens it.
            if (url.StartsWith ("newtab:"))
            {
                var link = url.Substring (7);
                var intent = new Intent (Intent.ActionView, Android.Net.Uri.Parse(link));
                m_activity.StartActivity (intent);

                return true;
            }
            IntBrowser.CreateInternalBrowser (m_activity, url);
            return true;
        }

        /// <summary>
        /// After each page load with a card set, stores the current punch count in the 'punches'
        /// option and runs initCard, the same call DoPunch makes after a punch. Only open or
        /// redeemable cards are initialized.
        /// </summary>
        public override void OnPageFinished (WebView view, string url)
        {
            base.OnPageFinished (view, url);

            if (m_card == null)
            {
                return;
            }

            // we do need to update the "punches" attribute to reflect the new current number
            m_card.Options.Set ("punches", m_card.LastPunchCount.ToString ());

            if (m_card.IsOpen || m_card.IsRedeemable)
            {
                string jscript = String.Format ("initCard(\"{0}\",\"{1}\");", m_card.Metadata.ToJSON (Norralor.Resources.ColorCaption).Replace ("\\", "\\\\").Replace ("\"", "\\\""), m_card.Options.ToJSON (Norralor.Resources.ColorCaption).Replace ("\\", "\\\\").Replace ("\"", "\\\""));
                view.LoadUrl ("javascript:" + jscript);

                // Rewrites every link whose target is _blank to open in the same frame and gives
                // it a 'newtab:' prefix. ShouldOverrideUrlLoading then receives it and opens it
                // outside the WebView.
                string sScript = "javascript: var allLinks = document.getElementsByTagName('a'); if (allLinks) {var i;for (i=0; i<allLinks.length; i++) {var link = allLinks[i];var target = link.getAttribute('target'); if (target && target == '_blank') {link.setAttribute('target','_self');link.href = 'newtab:'+link.href;}}}";
                // EvaluateJavascript exists from KitKat (API 19) on; older versions run the script
                // through a javascript: URL.
                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Kitkat)
                {
                    view.EvaluateJavascript (sScript, null);
                }
                else
                {
                    view.LoadUrl (sScript);
                }
            }
        }

        /// <summary>
        /// Any SSL certificate error cancels the load rather than letting it proceed.
        /// </summary>
        public override void OnReceivedSslError (WebView view, SslErrorHandler handler, Android.Net.Http.SslError error)
        {
            handler.Cancel ();			
        }
    }
}
