/*
 * Punchcard module item whose PunchStatus code, filled in by the punch-count cache, decides which
 * service call a punch triggers. Status 2 means redeemable, 1 and 4 mean open (4 also means the
 * daily limit is reached), and 3 or anything outside 1–4 means complete. ProcessPunchOrRedeem
 * resets a redeemable card or adds a punch to an open one, and InvalidatePunchcard invalidates a
 * given punch id. Both turn the service reply into a ProcessPunchResult for the callback.
 */
using System.Linq;
using Cyvetix.ContentParsers;
using Cyvetix.Folio.Api;
using Norralor.Data;
using Norralor.Services;

namespace Norralor.Models
{
    public class Punchcard
        : ModuleItem
    {
        public string Folder { get; set; }
        public string BusinessId { get; set; }
        public string LocationId { get; set; }
        public int LastPunchCount { get; set; }
        public int PunchStatus { get; set; }

        public OptionsList Metadata = new OptionsList();

        /// <summary>
        /// Reads the holes option and returns 1 when it is absent.
        /// </summary>
        public int HoleCount
        {
            get { return Options.GetAsInt("holes", 1); }
        }

        public bool IsRedeemable
        {
            get { return PunchStatus == 2; }
        }

        public bool IsOpen
        {
            // Status 4 also counts as open, so a card at its daily limit still goes to SetPunch.
            get { return (PunchStatus == 1 || PunchStatus == 4); }
        }

        public bool IsComplete
        {
            get
            {
                return (PunchStatus == 3 ||
                        PunchStatus > 4 ||
                        PunchStatus < 1);
            }
        }

        public bool IsReachedDailyPunches
        {
            get { return PunchStatus == 4; }
        }

        public bool IsReusable
        {
            get { return Options.GetAsBool("reusable", false); }
        }

        public void InvalidatePunchcard(string email, string pin, string punchId, System.Action<ProcessPunchResult> callback)
        {
            Factory.CreatePunchcardService().InvalidatePunch(email, punchId, pin, (int result) =>
            {
                var pr = new ProcessPunchResult();

                // Codes above 1 are failures, with 5 meaning a wrong PIN; codes 0 and 1 leave the
                // result as constructed.
                if (result > 1)
                {
                    pr.Succeeded = false;

                    if (result == 5)
                        pr.ErrorMessage = "Incorrect PIN number";
                    else
                        pr.ErrorMessage = "A server issue prevented this card from being redeemed. Please try again.";
                }

                if (callback != null)
                    callback(pr);
            });
        }

        /// <summary>
        /// A complete card matches neither branch, so no service call is made and the callback is
        /// not invoked.
        /// </summary>
        public void ProcessPunchOrRedeem(string email, string pin, System.Action<ProcessPunchResult> callback)
        {
            if (IsRedeemable)
            {
                Factory.CreatePunchcardService().ResetPunch(email, Id, pin, (int result) =>
                {
                    var pr = new ProcessPunchResult();

                    if (result > 1)
                    {
                        pr.Succeeded = false;

                        if (result == 5)
                            pr.ErrorMessage = "Incorrect PIN number";
                        else
                            pr.ErrorMessage = "A server issue prevented this card from being redeemed. Please try again.";
                    }

                    if (callback != null)
                        callback(pr);
                });
            }
            else if (IsOpen)
            {
                // Sends the title option, or "Untitled" when it is missing, and HoleCount along
                // with the ids; FromPunchResponse converts the reply.
                Factory.CreatePunchcardService().SetPunch(email, BusinessId, LocationId, Id, Options.GetAsString("title", "Untitled"), HoleCount, pin, (SetPunchResponse result) =>
                {
                    if (callback != null)
                        callback(ProcessPunchResult.FromPunchResponse(result));
                });
            }
        }
    }
}
