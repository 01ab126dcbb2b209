/*
 * Runs one contact import on a BackgroundWorker behind a small modal progress dialog. Loading the
 * form starts the worker, which reads either a raw CSV file (source 1) or a JSON result from a
 * configured web address (source 2). It appends ContactItem rows to ci_list and reports progress
 * as a percentage with a caption. When the worker ends, the dialog closes with OK, or shows the
 * error and closes with Cancel, and the caller then reads ci_list. The constructor wires the
 * worker's handlers before Load calls RunWorkerAsync.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace SydeLio
{
    public class frmImport : Form
    {
        /// <summary>
        /// The caller's own list object, extended in place.
        /// </summary>
        public List<ContactItem> ci_list;
        private string fileNameCSV;
        private string countryFilter;
        /// <summary>
        /// Read only by the CSV path; the web path checks for existing IDs in every case.
        /// </summary>
        private bool avoidDuplicates;
        /// <summary>
        /// 1 reads the CSV at fileNameCSV and 2 calls the web API. Any other value leaves the list
        /// untouched, and the dialog still returns OK.
        /// </summary>
        private int sourceList;
        private Label lbPercentage;
        private ProgressBar progressBar;
        private Button btnCancel;
        private BackgroundWorker bw = new BackgroundWorker();
        private IContainer components = null;

        public frmImport(string fileNameCSV, string countryFilter, List<ContactItem> ci_list, bool avoidDuplicates, int sourceList)
        {
            InitializeComponent();
            this.fileNameCSV = fileNameCSV;
            this.countryFilter = countryFilter;
            this.avoidDuplicates = avoidDuplicates;
            this.sourceList = sourceList;
            // A null list becomes an empty one, so imported rows are numbered from 1.
            this.ci_list = ci_list ?? new List<ContactItem>();
            bw.DoWork += new DoWorkEventHandler(Bw_DoWork);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Bw_RunWorkerCompleted);
            bw.ProgressChanged += new ProgressChangedEventHandler(Bw_ProgressChanged);
            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;
            lbPercentage.Text = "0";
        }

        /// <summary>
        /// Raised on the UI thread by the worker. UserState is the caption string passed with each
        /// ReportProgress call.
        /// </summary>
        private void Bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            lbPercentage.Text = (string)e.UserState;
            progressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Sets OK when the worker ends without an error, even when no rows were added. An error
        /// is shown and the dialog closes with Cancel.
        /// </summary>
        private void Bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                MessageBox.Show(e.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            else
                DialogResult = DialogResult.OK;
            this.Close();
        }

        private void Bw_DoWork(object sender, DoWorkEventArgs e)
        {
            if (sourceList == 1)
            {
                // The file is read once here only to count its lines, header included, and then
                // read again below.
                int lineCount = File.ReadLines(fileNameCSV).Count();
                int lineno = 0;
                int lineAdded = 0;
                // Rows are added to the caller's list and numbered after its contacts, so
                // duplicates are checked against those too.
                int contactCount = ci_list.Count;
                using (StreamReader reader = new StreamReader(fileNameCSV))
                {
                    string memline;
                    int percentComp = 0;
                    while ((memline = reader.ReadLine()) != null && !bw.CancellationPending)
                    {
                        lineno++;
                        // Raw layout: 0 ID, 1 call sign, 2 name, 3 city, 4 state, 5 country. Only
                        // commas outside double quotes split fields; the quotes stay in the fields.
                        string[] fields = Regex.Split(memline, ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
                        if (lineno > 1)
                        {
                            // Keeps a row when its country field contains the trimmed filter as a
                            // case-sensitive substring, e.g. "United" keeps both "United States"
                            // and "United Kingdom". An empty filter or exactly "%" keeps every
                            // row. Rows that are filtered out still count in the line total used
                            // for progress.
                            if (fields[5].Contains(countryFilter.Trim()) || countryFilter.Trim().Length == 0 || countryFilter == "%")
                            {
                                if (!this.avoidDuplicates)
                                {
                                    lineAdded++;
                                    AddToList(fields, contactCount + lineAdded);
                                }
                                else
                                {
                                    // Checks against ci_list as it grows, so an ID repeated later
                                    // in the same file is also skipped.
                                    if (!ContactExists(fields[0]))
                                    {
                                        lineAdded++;
                                        AddToList(fields, contactCount + lineAdded);
                                    }
                                }
                                // Added rows over all lines; e.g. a 201-line file with 100 rows
                                // added gives 100/201*100 = 49.75, which truncates to 49.
                                int percentProgress = (int)((lineAdded / (double)lineCount) * 100);
                                // Reports only when the whole-number percent changes, so there is
                                // one update per percent step rather than one per row.
                                if (percentComp != percentProgress)
                                {
                                    percentComp = percentProgress;
                                    bw.ReportProgress(percentProgress, percentProgress.ToString() + "% import done...");
                                }
                            }
                        }
                    }
                }
            }
            else if (sourceList == 2)
            {
                bw.ReportProgress(0, "Retrieving data from web...");
                // The trimmed filter is appended as-is to the WebApiUrl app setting.
                string url = ConfigurationManager.AppSettings["WebApiUrl"] + countryFilter.Trim();
                WebRequest req = WebRequest.Create(url);
                req.Method = "GET";
                WebResponse resp = req.GetResponse();
                string resString;
                using (Stream stream = resp.GetResponseStream())
                {
                    StreamReader sr = new StreamReader(stream);
                    resString = sr.ReadToEnd();
                    sr.Close();
                }
                // The JSON must map onto WebApiResult: count sets the progress total and results
                // is iterated.
                WebApiResult wApiRes = JsonConvert.DeserializeObject<WebApiResult>(resString);
                if (wApiRes.count > 0)
                {
                    int contactCount = ci_list.Count;
                    // Progress uses the reported count as the total, e.g. a count of 400 with 100
                    // items processed gives 25%.
                    int totalAdd = wApiRes.count;
                    int percentComp = 0;
                    int processed = 0;
                    foreach (WebApiDMR item in wApiRes.results)
                    {
                        if (bw.CancellationPending)
                            break;
                        processed++;
                        // Each result is checked against existing Call IDs; skipped items still
                        // advance progress.
                        if (!ContactExists(item.ID.ToString()))
                        {
                            contactCount++;
                            ContactItem ci = new ContactItem();
                            ci.Number = contactCount;
                            // Double quotes become spaces and the ends are trimmed, so
                            // "\"Denver\"" becomes Denver. A null first name leaves the call sign
                            // followed by one space.
                            ci.Call_Sign = item.CallSign.Replace('"', ' ').Trim() + " " + (item.Fname != null ? item.Fname.Replace('"', ' ').Trim() : "");
                            ci.Call_ID = item.ID;
                            ci.City = item.City.Replace('"', ' ').Trim();
                            ci.Country = item.Country.Replace('"', ' ').Trim();
                            ci.Province = item.State.Replace('"', ' ').Trim();
                            ci_list.Add(ci);
                        }
                        int percentProgress = (int)((processed / (double)totalAdd) * 100);
                        if (percentComp != percentProgress)
                        {
                            percentComp = percentProgress;
                            bw.ReportProgress(percentProgress, percentProgress.ToString() + "% import done...");
                        }
                    }
                }
                else
                {
                    // Zero results still end the worker without an error, so the dialog returns OK
                    // with the list unchanged.
                    MessageBox.Show("WebAPI didn't return any data...");
                }
            }
        }

        /// <summary>
        /// Builds a contact from a raw row: the call sign plus the first word of the name field,
        /// e.g. fields[2] "\"First Last\"" gives "First". Quoted city, state and country values are
        /// unwrapped the same way.
        /// </summary>
        private void AddToList(string[] fields, int number)
        {
            string fullName = fields[2].Replace('"', ' ').Trim();
            string[] name = fullName.Split(' ');
            ContactItem ci = new ContactItem();
            ci.Number = number;
            ci.Call_Sign = fields[1] + " " + name[0];
            // A non-numeric ID throws, which ends the worker. The dialog then shows the error and
            // closes with Cancel.
            ci.Call_ID = Convert.ToInt32(fields[0]);
            ci.City = fields[3].Replace('"', ' ').Trim();
            ci.Country = fields[5].Replace('"', ' ').Trim();
            ci.Province = fields[4].Replace('"', ' ').Trim();
            ci_list.Add(ci);
        }

        /// <summary>
        /// Compares by Call_ID only; a non-numeric ID throws and ends the import in the same way as
        /// a bad row.
        /// </summary>
        private bool ContactExists(string ContID)
        {
            int ID_Contact = Convert.ToInt32(ContID);
            return ci_list.Any(x => x.Call_ID == ID_Contact);
        }

        /// <summary>
        /// Starting on Load means the work begins once ShowDialog has created the form, so progress
        /// events have a window to update.
        /// </summary>
        private void frmImport_Load(object sender, EventArgs e)
        {
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Closing a modal dialog this way returns Cancel to the caller, and the worker stops.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // CancelAsync only sets CancellationPending; each loop checks it before its next row
            // or item.
            bw.CancelAsync();
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the caption, the progress bar and the Cancel button, and hooks Load to
        /// frmImport_Load, which starts the import.
        /// </summary>
        private void InitializeComponent()
        {
            this.lbPercentage = new Label();
            this.progressBar = new ProgressBar();
            this.btnCancel = new Button();
            this.SuspendLayout();

            this.lbPercentage.Location = new Point(160, 35);
            this.lbPercentage.Name = "lbPercentage";
            this.lbPercentage.Size = new Size(168, 13);
            this.lbPercentage.TabIndex = 0;
            this.lbPercentage.Text = "<lbPercentage>";
            this.lbPercentage.TextAlign = ContentAlignment.MiddleCenter;

            this.progressBar.Location = new Point(12, 70);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new Size(464, 23);
            this.progressBar.TabIndex = 1;

            this.btnCancel.Location = new Point(207, 105);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(488, 140);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.lbPercentage);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmImport";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Importing...";
            this.Load += new EventHandler(this.frmImport_Load);
            this.ResumeLayout(false);
        }
    }
}
