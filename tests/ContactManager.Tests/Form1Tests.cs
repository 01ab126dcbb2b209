/*
 * Drives Form1 end to end through its controls, found by name, and checks the contact count box
 * and the table's rows and objects. Each test gets a fresh, empty working directory, so the
 * HD1_CL.dat file that Form1 loads at start and rewrites on close belongs to that test alone. The
 * web import test uses the local user API server and the dialog closer from the import tests.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BrightIdeasSoftware;
using SydeLio;
using Xunit;

// The forms run on the test's thread, and Form1 reads and writes the working directory.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ContactManager.Tests
{
    public class Form1Tests
    {
        private const string Header = "Call Type,Contacts Alias,City,Province,Country,Call ID";

        /// <summary>
        /// Runs before each test, because xUnit makes a new instance of the class for every test.
        /// </summary>
        public Form1Tests()
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName);
        }

        [Fact]
        public void LoadsTheContactFileAtStartAndWritesItBackOnClose()
        {
            File.WriteAllLines("HD1_CL.dat", new[] { Header, "Private Call,DL1ABC Hans,Berlin,Berlin,Germany,2620001", "Private Call,PA0AAA Jan,Utrecht,Utrecht,Netherlands,2040001" });
            Form1 form = new Form1();
            form.Show();
            FastObjectListView table = (FastObjectListView)form.Controls["olvContactList"];

            Assert.Equal("2", form.Controls["tbContactsCount"].Text);
            Assert.Equal("PA0AAA Jan", table.Items[1].SubItems[2].Text);
            // A comma inside a field must not split the written line, so the saved file is
            // expected to turn it into a space, giving "Berlin  Mitte".
            table.Objects.Cast<ContactItem>().First().City = "Berlin, Mitte";
            form.Close();

            Assert.Equal(new[] { Header, "Private Call,DL1ABC Hans,Berlin  Mitte,Berlin,Germany,2620001", "Private Call,PA0AAA Jan,Utrecht,Utrecht,Netherlands,2040001" }, File.ReadAllLines("HD1_CL.dat"));
        }

        [Fact]
        public void WebImportAfterACancelledRawImportAddsToTheContactsShown()
        {
            File.WriteAllLines("HD1_CL.dat", new[] { Header, "Private Call,PA0AAA Jan,Utrecht,Utrecht,Netherlands,2040001" });
            frmImportTests.StartUserApi();
            Form1 form = new Form1();
            form.Show();
            // While this handler is attached, modal windows are closed at idle, so the raw import
            // is cancelled and adds nothing before the web import runs.
            Application.Idle += frmImportTests.CloseDialogs;
            ((Button)form.Controls["btnImportRaw"]).PerformClick();
            form.Controls["tbCountryFilter"].Text = "Germany";
            ((Button)form.Controls["btnImportWebApi"]).PerformClick();
            Application.Idle -= frmImportTests.CloseDialogs;

            // The one loaded contact stays first, followed by the server's German users 2620001 to
            // 2620003.
            Assert.Equal(new[] { 2040001, 2620001, 2620002, 2620003 }, ((FastObjectListView)form.Controls["olvContactList"]).Objects.Cast<ContactItem>().Select(c => c.Call_ID));
            Assert.Equal("4", form.Controls["tbContactsCount"].Text);
            form.Dispose();
        }

        [Fact]
        public void StartsEmptyWithoutAContactFile()
        {
            Form1 form = new Form1();
            form.Show();

            Assert.Equal("0", form.Controls["tbContactsCount"].Text);
            Assert.Empty(((FastObjectListView)form.Controls["olvContactList"]).Objects);
            form.Dispose();
        }
    }
}
