/*
 * Loads contact records from a comma-separated file and turns a record back into a comma-separated
 * row. GetData reads HD1_CL.dat from the working directory, treats the first line as a header and
 * maps each later line to an item. CreateRow writes fields in the same column order that GetData
 * reads.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SydeLio
{
    public class ContactItem
    {
        public int Number { get; set; }

        public int Call_ID { get; set; }
        public string Call_Sign { get; set; }

        public string City { get; set; }
        public string Province { get; set; }
        public string Country { get; set; }

       

        /// <summary>
        /// Returns an empty list when the file is missing; column 0 is never read.
        /// </summary>
        internal static List<ContactItem> GetData()
        {
            List<ContactItem> result = new List<ContactItem>();
            string fn = "HD1_CL.dat";
            int count = 0;
            if (File.Exists(fn))
            {
                using (StreamReader sr = new StreamReader(fn))
                {
                    string line = "";
                    while ((line = sr.ReadLine()) != null)
                    {
                        count++;

                        string[] parts = line.Split(new char[] { ',' });
                        if (count > 1)
                        {
                            ContactItem item = new ContactItem();
                            // Number counts data rows from 1, so the third file line gets 2.
                            item.Number = count - 1;
                            item.Call_Sign = parts[1];
                            // Convert.ToInt32 throws on non-numeric text.
                            item.Call_ID = Convert.ToInt32(parts[5]);
                            item.City = parts[2];
                            item.Country = parts[4];
                            item.Province = parts[3];
                            result.Add(item);
                        }
                    }
                }
            }
            return result;
        }

        internal string CreateRow()
        {
            // Commas inside text fields become spaces so that splitting on commas keeps every
            // column in place.
            return "Private Call," + Call_Sign.Replace("," , " ") + "," + City.Replace(",", " ") + "," + Province.Replace(",", " ") + "," + Country.Replace(",", " ") + "," + Call_ID.ToString();
        }
    }
}
