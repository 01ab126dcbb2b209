// Stand-in for the web user API server (GET /api/dmr/user/?country=X), which cannot be reached
// here. It answers on 127.0.0.1 only with {"count": n, "results": [...]}, the users of a data file
// whose country matches X case-insensitively, "%" standing for any run of characters.
// Start: UserApi.exe PORT DATAFILE; each line of DATAFILE is id,callsign,fname,city,state,country.
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace UserApi
{
    public class Program
    {
        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args[1]);
            Console.WriteLine("User API stand-in on http://127.0.0.1:" + args[0] + "/api/dmr/user/");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens on the port and answers each request on a background thread.
        /// </summary>
        public static void Start(int port, string dataFile)
        {
            string[][] users = File.ReadAllLines(dataFile).Select(line => line.Split(',')).ToArray();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/api/dmr/user/");
            listener.Start();
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    Answer(listener.GetContext(), users);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private static void Answer(HttpListenerContext context, string[][] users)
        {
            string country = context.Request.QueryString["country"] ?? "";
            Regex filter = new Regex("^" + string.Join(".*", country.Split('%').Select(Regex.Escape)) + "$", RegexOptions.IgnoreCase);
            var results = users.Where(user => filter.IsMatch(user[5]))
                .Select(user => new { id = int.Parse(user[0]), callsign = user[1], fname = user[2], city = user[3], state = user[4], country = user[5] })
                .ToList();
            byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { count = results.Count, results }));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
