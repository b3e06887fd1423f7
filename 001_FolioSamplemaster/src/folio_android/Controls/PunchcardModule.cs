/*
 * Shows a punch card summary for a module as a title and description in the punchcard_module
 * layout. Init inflates the layout and calls RefreshDisplay. For a current user with an email,
 * that shows a loading title and starts ShowPunchcardData; otherwise it shows a fixed prompt.
 * ShowPunchcardData collects the module's card ids on a worker thread and asks the punch card
 * service for that user's counts. It copies the counts onto the cards and writes the formatted
 * text into the two text views on the main thread.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using System.Linq;

using Cyvetix.Folio;
using Cyvetix.Folio.Api;

using Cymetra;

using Norralor.Services;
using Norralor.Models;
using Norralor;


namespace folio_android.Controls
{	
	class PunchcardModule : GenericModule
	{
		private Activity			m_activity;
		
		public PunchcardModule(Activity activity, Cyvetix.Folio.Api.Module module) : base (activity, module) {
			this.Init(activity, module);
		}
		
		/// <summary>
		/// The text views are found through the module itself, so the inflated layout must already
		/// be added, as Init does before calling this.
		/// </summary>
		public void RefreshDisplay(Cyvetix.Folio.Api.Module module) {
			string a_sTitle = "Loading...";
			string a_sDescription = "";
			
            RelativeLayout rl = (RelativeLayout)this.GetChildAt(0);
            if (AppManager.Users.CurrentUser.HasValue("email"))
            {
                this.ShowPunchcardData(AppManager.Users.CurrentUser.GetValue("email"), a_sTitle, a_sDescription);    
            }
            else
            {
                a_sTitle = "Punch Cards";
                a_sDescription = "Tap here to view the current Punch Cards";
            }
            // In the email case, "Loading..." is written after the fetch has started; the fetch's
            // main-thread callback replaces it when the counts arrive.
            this.FindViewById<TextView>(Resource.Id.title_text).Text = a_sTitle;
            this.FindViewById<TextView>(Resource.Id.description_text).Text = a_sDescription;
		}
		
		private void Init(Activity activity, Cyvetix.Folio.Api.Module module) {
			m_activity = activity;
            RelativeLayout rl = (RelativeLayout)activity.LayoutInflater.Inflate(Resource.Layout.punchcard_module, null);

			this.AddView(rl);

			RefreshDisplay(module);
		}
		
        private void ShowPunchcardData(string sEmail, string sTitle, string sDescription)
        {
            Threading.InvokeOnWorkerThread(() =>
            {
                List<string> lstIds = new List<string>();
                // Every item must be a Punchcard, or the foreach cast throws.
                foreach (Punchcard card in this.Module.Items)
                {
                    lstIds.Add(card.Id);
                }

                Norralor.Services.Factory.CreatePunchcardService().GetPunchCounts(sEmail, lstIds.ToArray(), (List<PunchCount> counts) =>
                {
                    List<Punchcard> lstPunchcards = new List<Punchcard>();
                    foreach (Punchcard card in this.Module.Items)
                    {
                        // Cards with no matching count keep their previous status and punch count
                        // but are still formatted.
                        PunchCount count = counts.Find(o => o.PunchId == card.Id);
                        if (count != null)
                        {
                            card.PunchStatus = count.PunchableStatus;
                            card.LastPunchCount = count.NumPunches;
                        }

                        lstPunchcards.Add(card);
                    }

                    Threading.InvokeOnMainThread(() =>
                    {
                        // sTitle and sDescription are used here only as the out targets of the
                        // formatter.
                        Formatting.FormatPunchcardWidgetForDisplay(lstPunchcards.ToArray(), out sTitle, out sDescription);
                        this.FindViewById<TextView>(Resource.Id.title_text).Text = sTitle;
                        this.FindViewById<TextView>(Resource.Id.description_text).Text = sDescription;
                    });
                });
            });
        }
	}
}
