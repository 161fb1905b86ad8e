/*
 * Drives a loop over Outlook items while showing progress. The public ProcessObjects overloads
 * wrap a folder, a selection or a path array in a getter closure that walks from the last index to
 * the first. The private loop wraps each item as an OutlookObject, hands it to the caller's
 * callback along with the path set by Initialize, and adds the callback's return value to
 * processedCount. Initialize should run before each pass to size the bar. Cancel sets a flag the
 * loop checks before each item, and Stop reports the totals and closes the form.
 */
using System;
using PluginArchiverUI;
using PluginArchiverUI.Localization;
using Microsoft.Office.Interop.Outlook;
using System.Windows.Forms;
using OutlookArchiver.Configuration;

namespace OutlookArchiver.UI
{
    public partial class ProgressDialog : Form
    {
        /// <summary>
        /// Suppresses only the final summary message in Stop.
        /// </summary>
        private bool nodialog;
        /// <summary>
        /// This flag is never reset. Once the user confirms a stop, every later pass fetches one
        /// item and exits.
        /// </summary>
        private bool canceled;
        /// <summary>
        /// Counts items handed to the callback across all passes. Initialize does not reset it.
        /// </summary>
        private int count;
        /// <summary>
        /// The sum of the callback's return values, compared with count in the summary.
        /// </summary>
        private int processedCount;
        private string path;

        public OutlookProfile Profile { get; set; }

        public ProgressDialog(bool nodialog, OutlookProfile profile)
        {
            InitializeComponent();
            this.nodialog = nodialog;
            this.Profile = profile;

            progressBar.Minimum = 0;
            senderLabel.Text = "";
            receivedDateLabel.Text = "";
            subjectLabel.Text = "";
            currentLabel.Text = "";

            // The profile must be non-null because its DestinationPath forms the caption.
            this.Text = $"Archiving to {profile.DestinationPath}";
        }

        public void Initialize(int count, string path)
        {
            // Value is zeroed before Maximum is set, so each pass starts with an empty bar.
            progressBar.Value = 0;
            progressBar.Maximum = count;
            this.path = path;
            senderLabel.Text = "";
            receivedDateLabel.Text = "";
            subjectLabel.Text = "";
            currentLabel.Text = "";
            totalLabel.Text = count.ToString();
        }

        private void UpdateUI(OutlookObject outlookObject)
        {
            senderLabel.Text = $"Sender = {outlookObject.Sender}";
            // Uses a month-first date and a 12-hour clock with an AM/PM designator.
            receivedDateLabel.Text = $"Received = {outlookObject.ReceivedDate:MM/dd/yyyy hh:mm tt}";
            subjectLabel.Text = $"Subject = {outlookObject.Subject}";
            // The bar advances only after an item is processed, so this shows the number of items
            // already stepped, starting at 0.
            currentLabel.Text = progressBar.Value.ToString();
        }

        private bool ProcessObjects(Func<dynamic> getObject, Func<dynamic, string, ProgressDialog, int> processObject)
        {
            // Visibility is sampled once. A form hidden at the start gets no label or bar updates
            // for the whole pass.
            bool visible = this.Visible;

            // Pumping window messages here and between items is what lets a click on the Stop
            // button run Cancel during the loop.
            System.Windows.Forms.Application.DoEvents();

            dynamic item;
            if ((item = getObject()) != null)
            {
                int collectCount = 0;
                while (item != null)
                {
                    try
                    {
                        if (canceled)
                            break;

                        // A null wrapper skips the callback, but the bar still advances for that
                        // item.
                        OutlookObject outlookObject = OutlookObject.Create(item);
                        if (outlookObject != null)
                        {
                            try
                            {
                                if (visible)
                                    UpdateUI(outlookObject);

                                count += 1;
                                processedCount += processObject(outlookObject, path, this);
                            }
                            finally
                            {
                                // The wrapper is disposed even if the callback throws. The
                                // exception then leaves the loop after the outer finally.
                                outlookObject.Dispose();
                            }
                        }

                        // Caps Value at Maximum when more items arrive than the count passed to
                        // Initialize.
                        if (visible && progressBar.Value < progressBar.Maximum)
                            progressBar.Value++;
                    }
                    finally
                    {
                        // The counter is post-incremented, so the check first passes at value 100,
                        // on the 101st item. It then resets to 0, repeating every 101 items so
                        // finalizers of discarded item wrappers get a chance to run.
                        if (collectCount++ > 99)
                        {
                            collectCount = 0;
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                        }
                    }

                    System.Windows.Forms.Application.DoEvents();

                    item = getObject();
                }

                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            // Also returns true when the cancel happened in an earlier pass.
            return canceled;
        }

        public bool ProcessObjects(MAPIFolder folder, Func<dynamic, string, ProgressDialog, int> processObject)
        {
            // Outlook item indexes run from Count down to 1 here. Counting down means that
            // removing the current item in the callback does not shift the indexes still to visit.
            int index = folder.Items.Count;
            return ProcessObjects(() => (index > 0) ? folder.Items[index--] : null, processObject);
        }

        public bool ProcessObjects(Selection selection, Func<dynamic, string, ProgressDialog, int> processObject)
        {
            int index = selection.Count;
            // Reads the selection in the same descending, 1-based order as the folder overload.
            return ProcessObjects(() => (index > 0) ? selection[index--] : null, processObject);
        }

        public bool ProcessObjects<T>(T[] paths, Func<T, dynamic> getObject, Func<dynamic, string, ProgressDialog, int> processObject)
        {
            int index = paths.Length;
            // Arrays are 0-based, so a pre-decrement is used: a length of 3 visits indexes 2, 1
            // and 0. If getObject returns null for any path, the whole loop ends early.
            return ProcessObjects(() => (index > 0) ? getObject(paths[--index]) : null, processObject);
        }

        public void Cancel()
        {
            // Once canceled, no further prompt appears. Answering No lets processing continue.
            if (!canceled)
            {
                if (MessageBox.Show(Resources.Get("STOP_ARCHIVING_QUESTION"), Resources.Get("ARCHIVER_CAPTION"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    canceled = true;
            }
        }

        private void stopProcessingButton_Click(object sender, EventArgs e)
        {
            this.Cancel();
        }

        public void Stop()
        {
            // The summary appears only when dialogs are allowed and the run was not canceled. The
            // form closes in every case.
            if (!nodialog && !canceled)
                PluginArchiverUI.Util.DisplayInfo(Resources.Get("OBJECT_S_ARCHIVED_MESSAGE", processedCount, count));

            this.Close();
        }
    }
}
