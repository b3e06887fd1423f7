/*
 * Extends the library startup controller to turn package and content-loading events into progress
 * updates for an abstract OnUpdateStatus that subclasses render. OnBeginLoad subscribes to package
 * status and log events and keeps the device awake, and OnEndLoad reverses both. The
 * content-loading hooks do the same for loading progress. The log and status handlers share the
 * last message and percentage, so each update shows the latest of both.
 */
using System;
using System.Linq;
using Cymetra;
using Cymetra.UI;
using Cymetra.And;
using Cymetra.And.Loggr;

using Cyvetix.Folio;
using Cyvetix.Folio.Api;
using Cyvetix.Folio.Models;
using Cymetra.And.Packaging;
using Cyvetix;

namespace Norralor
{
    public abstract class StartupController : Cyvetix.Folio.Controllers.StartupController
    {
        #region "Private Members"

        private string _lastMessage = "";
        private int _lastPercent = 0;

        #endregion

        #region "Protected Overrides"

        /// <summary>
        /// Shows the error after the base handling; for a fatal error the app exits only once the
        /// alert is dismissed, whichever button is pressed.
        /// </summary>
        protected override void OnError(string title, string description, bool fatal)
        {
            base.OnError(title, description, fatal);

            MessageBox.Alert(title, description, (index) =>
            {
                if (fatal)
                {
                    App.Exit();
                }
            });
        }

        protected override void OnBeginLoad()
        {
            // Register for the important status and log events
            AppManager.Packages.StatusChange += HandleStatusChange;
            AppManager.Packages.LogMessage += HandleLogMessage;

            // This next line is to prevent the app
            // from going to sleep mode while loading
            // if the content updating package is very large,
            // it can sometime take a while!

            Device.IsSleepTimerEnabled = false;

            base.OnBeginLoad();
        }

        protected override void OnEndLoad()
        {
            // Unregister when done

            AppManager.Packages.StatusChange -= HandleStatusChange;
            AppManager.Packages.LogMessage -= HandleLogMessage;

            // Restores the sleep timer turned off in OnBeginLoad.
            Device.IsSleepTimerEnabled = true;

            base.OnEndLoad();
        }

        protected override void OnEndLoadContent()
        {
            AppManager.Events.ContentLoadingUpdate -= HandleContentLoadingUpdate;

            base.OnEndLoadContent();
        }

        protected override void OnBeginLoadContent()
        {
            AppManager.Events.ContentLoadingUpdate += HandleContentLoadingUpdate;

            base.OnBeginLoadContent();
        }

        #endregion
        #region "Event Handlers"

        /// <summary>
        /// Drops any text containing "Warning" and swaps raw text for a short user-facing phrase.
        /// Tests are case-sensitive and run on the text as already replaced, so the first keyword
        /// that matches in order wins: "Download and Extract" becomes "Downloading content...".
        /// Unmatched text is shown unchanged.
        /// </summary>
        private void HandleLogMessage(object sender, LogMessageEventArgs data)
        {
            string msg = data.MessageText;

            if (msg.Contains("Warning"))
            {
                return;
            }

            if (msg.Contains("Install"))
            {
                msg = "Preparing first use...";
            }

            if (msg.Contains("Updating"))
            {
                msg = "Updating content...";
            }

            if (msg.Contains("Removing"))
            {
                msg = "Updating content...";
            }

            if (msg.Contains("Download"))
            {
                msg = "Downloading content...";
            }

            if (msg.Contains("Extract"))
            {
                msg = "Extracting content...";
            }

            if (msg.Contains("Needs"))
            {
                msg = "Downloading content...";
            }

            if (msg.Contains("Process") || msg.Contains("All processing"))
            {
                msg = "Installing content...";
            }

            _lastMessage = msg;

            OnUpdateStatus(_lastMessage, _lastPercent);
        }


        private void HandleStatusChange(object sender, StatusChangeEventArgs data)
        {
            // Percentages below 1 are ignored, so a 0 report leaves the last shown percentage in
            // place.
            if (data.OverallPercentComplete < 1)
            {
                return;
            }

            _lastPercent = data.OverallPercentComplete;
            OnUpdateStatus(_lastMessage, _lastPercent);
        }




        private void HandleContentLoadingUpdate(object sender, ProgressUpdateEventArgs data)
        {
            // Uses a fixed caption and the event's own percentage, leaving the shared message and
            // percentage untouched.
            OnUpdateStatus("Loading...", data.PercentComplete);
        }
        #endregion
        #region "Public Methods"

        public abstract void OnUpdateStatus(string text, int percent);

        #endregion

    }
}
