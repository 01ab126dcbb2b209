/*
 * Keeps a contact list in a window. The list is filled at load, replaced by a CSV read or by the
 * import dialog, shown in an ObjectListView, and written out as CSV on export and when the window
 * closes. The field ca_list and the list view's objects are kept in step: each path that loads
 * contacts assigns ca_list, passes it to SetObjects and updates the count box. Imports give the
 * dialog a copy of ca_list, or an empty list, and take its result only when it returns OK. Export
 * and the save on close read the rows from the list view, not from ca_list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace SydeLio
{
    public class Form1 : Form
    {
        private Button btnImportHD1;
        private Button btnExportHD1;
        private Button btnImportRaw;
        private Button btnImportNew;
        private Button btnImportWebApi;
        private TextBox tbCountryFilter;
        private Label label2;
        private Label label3;
        private TextBox tbContactsCount;
        private Button btReadHD1;
        private Button btWriteHD1;
        private BrightIdeasSoftware.FastObjectListView olvContactList;
        private BrightIdeasSoftware.OLVColumn olvColumn7;
        private BrightIdeasSoftware.OLVColumn olvColumn8;
        private BrightIdeasSoftware.OLVColumn olvColumn9;
        private BrightIdeasSoftware.OLVColumn olvColumn10;
        private BrightIdeasSoftware.OLVColumn olvColumn11;
        private BrightIdeasSoftware.OLVColumn olvColumn12;
        /// <summary>
        /// Current contacts. Each load or import assigns a new list object here rather than adding
        /// to this one, so a cancelled import dialog leaves it as it was.
        /// </summary>
        private List<ContactItem> ca_list = new List<ContactItem>();
        private IContainer components = null;

        public Form1()
        {
            InitializeComponent();
            // Starts the country filter at the machine's region name, e.g. "Germany" for a German
            // region setting. The raw CSV imports keep only rows whose country field contains this
            // text.
            tbCountryFilter.Text = System.Globalization.RegionInfo.CurrentRegion.EnglishName;
        }

        private void btnImportHD1_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "Open CSV file";
            openFileDialog.Filter = "CSV files| *.csv";
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                Cursor.Current = Cursors.WaitCursor;
                string fname = openFileDialog.FileName;
                int lineno = 0;
                // The rows replace ca_list only once the whole file has been read.
                List<ContactItem> fileList = new List<ContactItem>();
                try
                {
                    using (StreamReader reader = new StreamReader(fname))
                    {
                        string memline;
                        while ((memline = reader.ReadLine()) != null)
                        {
                            lineno++;
                            string[] fields = memline.Split(',');
                            if (lineno > 1)
                            {
                                ContactItem ci = new ContactItem();
                                ci.Number = lineno - 1;
                                ci.Call_Sign = fields[1];
                                // Convert.ToInt32 throws on a blank or non-numeric Call ID, and a
                                // short row throws on the index. Either lands in the catch below
                                // with the line count so far, header included.
                                ci.Call_ID = Convert.ToInt32(fields[5]);
                                ci.City = fields[2];
                                ci.Country = fields[4];
                                ci.Province = fields[3];
                                fileList.Add(ci);
                            }
                        }
                        ca_list = fileList;
                        olvContactList.SetObjects(ca_list);
                        tbContactsCount.Text = ca_list.Count.ToString();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Line " + lineno + ": " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // Reached both after success and after an error, so the wait cursor is restored
                // either way.
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Load event handler: takes whatever ContactItem.GetData returns as the starting list and
        /// shows it.
        /// </summary>
        private void Load_Data(object sender, EventArgs e)
        {
            ca_list = ContactItem.GetData();
            tbContactsCount.Text = ca_list.Count.ToString();
            olvContactList.SetObjects(ca_list);
        }
        
        /// <summary>
        /// Merges a raw CSV into the current contacts. The dialog gets a copy of ca_list with
        /// duplicate checking on (source 1), so Call IDs already present or repeated in the file
        /// are skipped, and new rows are numbered after the existing ones.
        /// </summary>
        private void btnImportNew_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "Open CSV file";
            openFileDialog.Filter = "CSV files| *.csv";
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                frmImport f = new frmImport(openFileDialog.FileName, tbCountryFilter.Text, new List<ContactItem>(ca_list), true, 1);
                // Count before the import, for the message below; e.g. 100 before and 130 returned
                // gives "30 members added".
                int count = ca_list.Count;
                // The dialog returns OK once its worker finishes without an error. Closing it
                // earlier with Cancel, or an error, gives the "Cancelled" branch.
                if (f.ShowDialog() == DialogResult.OK)
                {
                    ca_list = f.ci_list;
                    olvContactList.SetObjects(f.ci_list);
                    tbContactsCount.Text = f.ci_list.Count.ToString();
                    MessageBox.Show("Import complete " + (f.ci_list.Count - count) + " members added !", "Complete", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else 
                    MessageBox.Show("Cancelled", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Writes the rows shown in the list view under the header whose column order
        /// btnImportHD1_Click reads. The text of each row comes from ContactItem.CreateRow.
        /// </summary>
        private void btnExportHD1_Click(object sender, EventArgs e)
        {
            string fileName = "HD1_ContactsToImport.csv";
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = fileName;
            sfd.Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                Cursor.Current = Cursors.WaitCursor;
                List<ContactItem> items = GetContactList();
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Call Type,Contacts Alias,City,Province,Country,Call ID");
                foreach (ContactItem item in items)
                {
                    sb.AppendLine(item.CreateRow());
                }
                // WriteAllText replaces any existing file at the chosen path.
                File.WriteAllText(sfd.FileName, sb.ToString());
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Returns the same objects that were passed to SetObjects, so edits made in the grid are
        /// included. The cast expects ContactItem objects, which is what each loader here passes.
        /// </summary>
        private List<ContactItem> GetContactList()
        {
            List<ContactItem> retList = new List<ContactItem>();
            foreach (object item in olvContactList.Objects)
            {
                ContactItem contactItem = (ContactItem)item;
                retList.Add(contactItem);
            }
            return retList;
        }

        private bool ContactExists(string ContID)
        {
            int ID_Contact = Convert.ToInt32(ContID);
            return ca_list.Any(x => x.Call_ID == ID_Contact);
        }

        /// <summary>
        /// FormClosing handler: writes every shown contact to HD1_CL.dat. The path is relative, so
        /// it resolves against the process's current directory, and the file is overwritten each
        /// time the window closes, even when nothing changed.
        /// </summary>
        private void Save_Data(object sender, FormClosingEventArgs e)
        {
            string fileName = "HD1_CL.dat";
            List<ContactItem> items = GetContactList();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Call Type,Contacts Alias,City,Province,Country,Call ID");
            foreach (ContactItem item in items)
            {
                sb.AppendLine(item.CreateRow());
            }
            File.WriteAllText(fileName, sb.ToString());
        }

        /// <summary>
        /// Web import (source 2) working on a copy of ca_list. An empty filter is replaced by "%"
        /// in the box itself before it is sent, and the dialog skips IDs already present whatever
        /// the duplicate flag says.
        /// </summary>
        private void btnImportWebApi_Click(object sender, EventArgs e)
        {
            if (tbCountryFilter.Text.Trim().Length == 0)
                tbCountryFilter.Text = "%";
            frmImport f = new frmImport("aa", tbCountryFilter.Text, new List<ContactItem>(ca_list), false, 2);
            int count = ca_list.Count;
            if (f.ShowDialog() == DialogResult.OK)
            {
                ca_list = f.ci_list;
                olvContactList.SetObjects(f.ci_list);
                tbContactsCount.Text = f.ci_list.Count.ToString();
                MessageBox.Show("Import complete " + (f.ci_list.Count - count) + " members added !", "Complete", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
                MessageBox.Show("Cancelled", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// Replaces all contacts with a raw CSV. The dialog starts from an empty list without
        /// duplicate checks, so every row that passes the country filter is kept and numbered from
        /// 1, and the message reports the full count.
        /// </summary>
        private void btnImportRaw_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "Open CSV file";
            openFileDialog.Filter = "CSV files| *.csv";
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                frmImport f = new frmImport(openFileDialog.FileName, tbCountryFilter.Text, new List<ContactItem>(), false, 1);
                if (f.ShowDialog() == DialogResult.OK)
                {
                    ca_list = f.ci_list;
                    olvContactList.SetObjects(f.ci_list);
                    tbContactsCount.Text = f.ci_list.Count.ToString();
                    MessageBox.Show("Import complete " + f.ci_list.Count + " members added !", "Complete", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else 
                    MessageBox.Show("Cancelled", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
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
        /// Builds the controls and wires the events: Load runs Load_Data and FormClosing runs
        /// Save_Data. Each column's AspectName must match a ContactItem property name for its
        /// values to show. Number and Call ID are read-only; the other cells are edited on
        /// double-click.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
            this.btnImportHD1 = new Button();
            this.btnExportHD1 = new Button();
            this.btnImportRaw = new Button();
            this.btnImportNew = new Button();
            this.btnImportWebApi = new Button();
            this.tbCountryFilter = new TextBox();
            this.label2 = new Label();
            this.label3 = new Label();
            this.tbContactsCount = new TextBox();
            this.btReadHD1 = new Button();
            this.btWriteHD1 = new Button();
            this.olvContactList = new BrightIdeasSoftware.FastObjectListView();
            this.olvColumn7 = new BrightIdeasSoftware.OLVColumn();
            this.olvColumn8 = new BrightIdeasSoftware.OLVColumn();
            this.olvColumn9 = new BrightIdeasSoftware.OLVColumn();
            this.olvColumn10 = new BrightIdeasSoftware.OLVColumn();
            this.olvColumn11 = new BrightIdeasSoftware.OLVColumn();
            this.olvColumn12 = new BrightIdeasSoftware.OLVColumn();
            ((ISupportInitialize)this.olvContactList).BeginInit();
            this.SuspendLayout();

            this.btnImportHD1.Location = new Point(1189, 82);
            this.btnImportHD1.Name = "btnImportHD1";
            this.btnImportHD1.Size = new Size(99, 23);
            this.btnImportHD1.TabIndex = 1;
            this.btnImportHD1.Text = "Import HD1 csv";
            this.btnImportHD1.UseVisualStyleBackColor = true;
            this.btnImportHD1.Click += new EventHandler(this.btnImportHD1_Click);

            this.btnExportHD1.Location = new Point(1189, 113);
            this.btnExportHD1.Name = "btnExportHD1";
            this.btnExportHD1.Size = new Size(99, 23);
            this.btnExportHD1.TabIndex = 2;
            this.btnExportHD1.Text = "Export HD1 csv";
            this.btnExportHD1.UseVisualStyleBackColor = true;
            this.btnExportHD1.Click += new EventHandler(this.btnExportHD1_Click);

            this.btnImportRaw.Location = new Point(1189, 181);
            this.btnImportRaw.Name = "btnImportRaw";
            this.btnImportRaw.Size = new Size(99, 49);
            this.btnImportRaw.TabIndex = 3;
            this.btnImportRaw.Text = "Import Raw contacts";
            this.btnImportRaw.UseVisualStyleBackColor = true;
            this.btnImportRaw.Click += new EventHandler(this.btnImportRaw_Click);

            this.btnImportNew.Location = new Point(1189, 240);
            this.btnImportNew.Name = "btnImportNew";
            this.btnImportNew.Size = new Size(99, 49);
            this.btnImportNew.TabIndex = 4;
            this.btnImportNew.Text = "Import NEW Raw contacts";
            this.btnImportNew.UseVisualStyleBackColor = true;
            this.btnImportNew.Click += new EventHandler(this.btnImportNew_Click);

            this.btnImportWebApi.Location = new Point(1189, 395);
            this.btnImportWebApi.Name = "btnImportWebApi";
            this.btnImportWebApi.Size = new Size(99, 49);
            this.btnImportWebApi.TabIndex = 5;
            this.btnImportWebApi.Text = "Import from WebAPI";
            this.btnImportWebApi.UseVisualStyleBackColor = true;
            this.btnImportWebApi.Click += new EventHandler(this.btnImportWebApi_Click);

            this.tbCountryFilter.Location = new Point(1189, 369);
            this.tbCountryFilter.Name = "tbCountryFilter";
            this.tbCountryFilter.Size = new Size(100, 20);
            this.tbCountryFilter.TabIndex = 6;
            this.tbCountryFilter.TextAlign = HorizontalAlignment.Center;

            this.label2.AutoSize = true;
            this.label2.Location = new Point(1205, 353);
            this.label2.Name = "label2";
            this.label2.Size = new Size(65, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "Country filter";

            this.label3.AutoSize = true;
            this.label3.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.label3.Location = new Point(1192, 24);
            this.label3.Name = "label3";
            this.label3.Size = new Size(93, 13);
            this.label3.TabIndex = 9;
            this.label3.Text = "Contacts count";

            this.tbContactsCount.BackColor = SystemColors.Info;
            this.tbContactsCount.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.tbContactsCount.Location = new Point(1188, 40);
            this.tbContactsCount.Name = "tbContactsCount";
            this.tbContactsCount.ReadOnly = true;
            this.tbContactsCount.ShortcutsEnabled = false;
            this.tbContactsCount.Size = new Size(100, 20);
            this.tbContactsCount.TabIndex = 10;
            this.tbContactsCount.TabStop = false;
            this.tbContactsCount.TextAlign = HorizontalAlignment.Center;

            this.btReadHD1.Enabled = false;
            this.btReadHD1.Location = new Point(1190, 522);
            this.btReadHD1.Name = "btReadHD1";
            this.btReadHD1.Size = new Size(99, 23);
            this.btReadHD1.TabIndex = 11;
            this.btReadHD1.Text = "Read from HD1";
            this.btReadHD1.UseVisualStyleBackColor = true;

            this.btWriteHD1.Enabled = false;
            this.btWriteHD1.Location = new Point(1190, 556);
            this.btWriteHD1.Name = "btWriteHD1";
            this.btWriteHD1.Size = new Size(99, 23);
            this.btWriteHD1.TabIndex = 12;
            this.btWriteHD1.Text = "Write to HD1";
            this.btWriteHD1.UseVisualStyleBackColor = true;

            this.olvContactList.AllColumns.Add(this.olvColumn7);
            this.olvContactList.AllColumns.Add(this.olvColumn8);
            this.olvContactList.AllColumns.Add(this.olvColumn9);
            this.olvContactList.AllColumns.Add(this.olvColumn10);
            this.olvContactList.AllColumns.Add(this.olvColumn11);
            this.olvContactList.AllColumns.Add(this.olvColumn12);
            this.olvContactList.CellEditActivation = BrightIdeasSoftware.ObjectListView.CellEditActivateMode.DoubleClick;
            this.olvContactList.Columns.AddRange(new ColumnHeader[] {
                this.olvColumn7,
                this.olvColumn8,
                this.olvColumn9,
                this.olvColumn10,
                this.olvColumn11,
                this.olvColumn12});
            this.olvContactList.FullRowSelect = true;
            this.olvContactList.GridLines = true;
            this.olvContactList.Location = new Point(31, 24);
            this.olvContactList.MultiSelect = false;
            this.olvContactList.Name = "olvContactList";
            this.olvContactList.ShowGroups = false;
            this.olvContactList.Size = new Size(1120, 555);
            this.olvContactList.TabIndex = 13;
            this.olvContactList.UseCompatibleStateImageBehavior = false;
            this.olvContactList.View = View.Details;
            this.olvContactList.VirtualMode = true;

            this.olvColumn7.AspectName = "Number";
            this.olvColumn7.HeaderFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.olvColumn7.HeaderTextAlign = HorizontalAlignment.Center;
            this.olvColumn7.IsEditable = false;
            this.olvColumn7.Text = "Number";
            this.olvColumn7.TextAlign = HorizontalAlignment.Center;
            this.olvColumn7.Width = 80;

            this.olvColumn8.AspectName = "Call_ID";
            this.olvColumn8.HeaderFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.olvColumn8.HeaderTextAlign = HorizontalAlignment.Center;
            this.olvColumn8.IsEditable = false;
            this.olvColumn8.Text = "Call ID";
            this.olvColumn8.TextAlign = HorizontalAlignment.Center;
            this.olvColumn8.Width = 80;

            this.olvColumn9.AspectName = "Call_Sign";
            this.olvColumn9.HeaderFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.olvColumn9.Text = "Call Sign / Name";
            this.olvColumn9.Width = 300;

            this.olvColumn10.AspectName = "City";
            this.olvColumn10.HeaderFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.olvColumn10.Text = "City";
            this.olvColumn10.Width = 200;

            this.olvColumn11.AspectName = "Province";
            this.olvColumn11.HeaderFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.olvColumn11.Text = "Province";
            this.olvColumn11.Width = 250;

            this.olvColumn12.AspectName = "Country";
            this.olvColumn12.HeaderFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.olvColumn12.Text = "Country";
            this.olvColumn12.Width = 200;

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1334, 604);
            this.Controls.Add(this.olvContactList);
            this.Controls.Add(this.btWriteHD1);
            this.Controls.Add(this.btReadHD1);
            this.Controls.Add(this.tbContactsCount);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tbCountryFilter);
            this.Controls.Add(this.btnImportWebApi);
            this.Controls.Add(this.btnImportNew);
            this.Controls.Add(this.btnImportRaw);
            this.Controls.Add(this.btnExportHD1);
            this.Controls.Add(this.btnImportHD1);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "SydeLio - Contact manager by John, N0CALL";
            this.FormClosing += new FormClosingEventHandler(this.Save_Data);
            this.Load += new EventHandler(this.Load_Data);
            ((ISupportInitialize)this.olvContactList).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
