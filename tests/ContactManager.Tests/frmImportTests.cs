/*
 * Runs the import dialog modally, on raw CSV files and on the user API, and checks which contacts
 * it yields, in what order and with what numbers. Each test writes its own temporary raw file with
 * a header row and quoted name and place fields, and one city in it holds a comma. The local user
 * API server is started once per test run and shared with the Form1 tests. A handler on
 * Application.Idle closes other modal windows so that a test cannot hang on them.
 */
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SydeLio;
using Xunit;

namespace ContactManager.Tests
{
    public class frmImportTests
    {
        private readonly string rawFile = Path.GetTempFileName();

        public frmImportTests()
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            File.WriteAllLines(rawFile, new[]
            {
                "RADIO_ID,CALLSIGN,FIRST_NAME,CITY,STATE,COUNTRY",
                "5001,DA1AA,\"Anna Schmidt\",\"Koeln\",\"NRW\",\"Germany\"",
                "5002,PA2BB,\"Piet Jansen\",\"Delft\",\"Zuid-Holland\",\"Netherlands\"",
                "5003,DB3CC,\"Karl Otto\",\"Bonn, Beuel\",\"NRW\",\"Germany\""
            });
        }

        private static bool userApiStarted;

        /// <summary>
        /// Starts the user API stand-in on the test setting's port, once for all the tests.
        /// </summary>
        internal static void StartUserApi()
        {
            // The listener can register the port's prefix only once, so later calls must not start
            // a second server. The port is taken from the WebApiUrl setting so the server answers
            // on the port that setting names.
            if (!userApiStarted)
                UserApi.Program.Start(new System.Uri(ConfigurationManager.AppSettings["WebApiUrl"]).Port, Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "users.csv"));
            userApiStarted = true;
        }

        /// <summary>
        /// Added to Application.Idle: closes each modal window but the import dialog, as a user who
        /// cancels a file dialog or closes a message.
        /// </summary>
        internal static void CloseDialogs(object sender, System.EventArgs e)
        {
            // ToList takes a snapshot first, because closing a form changes Application.OpenForms
            // while it is being enumerated.
            foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(form => form.Modal && !(form is frmImport)).ToList())
                dialog.Close();
        }

        private static ContactItem Contact(int number, int id)
        {
            // The placeholder call sign "OLD" plus the ID and the empty place fields set existing
            // rows apart from imported ones.
            return new ContactItem { Number = number, Call_ID = id, Call_Sign = "OLD" + id, City = "", Province = "", Country = "" };
        }

        [Theory]
        [InlineData("Germany", new[] { 5001, 5003 })]
        [InlineData("%", new[] { 5001, 5002, 5003 })]
        public void RawImportKeepsTheRowsOfTheCountryFilter(string filter, int[] ids)
        {
            frmImport f = new frmImport(rawFile, filter, new List<ContactItem>(), false, 1);

            Assert.Equal(DialogResult.OK, f.ShowDialog());
            Assert.Equal(ids, f.ci_list.Select(c => c.Call_ID));
            ContactItem first = f.ci_list[0];
            // The first row, 5001, shows the call sign joined with the first word of the quoted
            // first name, with the quotes removed.
            Assert.Equal(new object[] { 1, "DA1AA Anna", "Koeln", "NRW", "Germany" }, new object[] { first.Number, first.Call_Sign, first.City, first.Province, first.Country });
            Assert.Equal("Bonn, Beuel", f.ci_list.Last().City);
        }

        [Fact]
        public void ImportThatFailsIsNotTakenAsDone()
        {
            // This row has its ID and call sign swapped, so its RADIO_ID is not a number.
            File.AppendAllLines(rawFile, new[] { "DL9ZZ,5004,\"Eva Braun\",\"Jena\",\"Thuringia\",\"Germany\"" });
            frmImport f = new frmImport(rawFile, "%", new List<ContactItem>(), false, 1);
            Application.Idle += CloseDialogs;
            DialogResult result = f.ShowDialog();
            Application.Idle -= CloseDialogs;

            Assert.NotEqual(DialogResult.OK, result);
        }

        [Fact]
        public void NewRawImportAddsOnlyTheMissingContactsAfterTheExistingOnes()
        {
            List<ContactItem> contacts = new List<ContactItem> { Contact(1, 7001), Contact(2, 5002) };
            frmImport f = new frmImport(rawFile, "%", contacts, true, 1);

            Assert.Equal(DialogResult.OK, f.ShowDialog());
            Assert.Same(contacts, f.ci_list);
            // 5002 is already listed, so only 5001 and 5003 are appended, and their numbers
            // continue after 2.
            Assert.Equal(new[] { 7001, 5002, 5001, 5003 }, contacts.Select(c => c.Call_ID));
            Assert.Equal(new[] { 1, 2, 3, 4 }, contacts.Select(c => c.Number));
        }

        [Fact]
        public void WebImportAddsTheServersUsersThatTheListLacks()
        {
            StartUserApi();
            List<ContactItem> contacts = new List<ContactItem> { Contact(1, 2620002), Contact(2, 7001) };
            frmImport f = new frmImport("aa", "Germany", contacts, false, 2);

            Assert.Equal(DialogResult.OK, f.ShowDialog());
            // 2620002 is already present, so only 2620001 and 2620003 from the server are added
            // after the existing two.
            Assert.Equal(new[] { 2620002, 7001, 2620001, 2620003 }, contacts.Select(c => c.Call_ID));
            Assert.Equal(new[] { "DL1ABC Hans", "DO3KLM Jonas" }, contacts.Skip(2).Select(c => c.Call_Sign));
            Assert.Equal(new[] { 3, 4 }, contacts.Skip(2).Select(c => c.Number));
        }
    }
}
