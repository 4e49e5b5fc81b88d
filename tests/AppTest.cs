/*
 * Base for the UI tests. Each test empties the local database file mdb.db, under the same folder
 * the host's FileHelper uses, resets the server's JSON state and deletes the SMS outbox. Start
 * builds a Platform that prints into a StringWriter, and Run feeds it commands. Helpers read the
 * state file and the outbox back.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Host;
using M.Models;
using Newtonsoft.Json;
using SQLite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Each test starts the real App on the platform stand-in, with an empty local database and
    // the stand-in server's state given by the test.
    public abstract class AppTest
    {
        static readonly string State = Environment.GetEnvironmentVariable("STUB_STATE");
        static readonly string Outbox = Environment.GetEnvironmentVariable("STUB_OUTBOX");
        protected readonly SQLiteConnection Db;
        readonly StringWriter screen = new StringWriter();
        Platform phone;

        protected AppTest()
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            Db = new SQLiteConnection(Path.Combine(folder, "mdb.db"));
            Db.CreateTable<CONFIG>();
            Db.CreateTable<PROFILE>();
            // CreateTable leaves existing tables alone, so rows left by an earlier test are
            // deleted here.
            Db.DeleteAll<CONFIG>();
            Db.DeleteAll<PROFILE>();
            File.Delete(Outbox);
            // An empty object gives the server no agents, profiles or transactions; it fills in
            // empty arrays when it reads the state.
            Server(new { });
        }

        protected static void Server(object state) => File.WriteAllText(State, JsonConvert.SerializeObject(state));

        protected static JsonNode ServerState => JsonNode.Parse(File.ReadAllText(State));

        protected static JsonNode ServerProfile(int id) => ServerState["profiles"].AsArray().Single(p => (int)p["ID"] == id);

        // Whether the server holds a transaction from FROM to TO with DATA.
        protected static bool Sent(int from, int to, int data) => ServerState["transactions"].ToJsonString().Contains($"\"FROM\":{from},\"TO\":{to},\"DATA\":{data}}}");

        protected void Config(string key, object value) => Db.InsertOrReplace(new CONFIG { KEY = key, VALUE = value.ToString() });

        protected string Key(string key) => Db.Find<CONFIG>(key)?.VALUE;

        protected string Start()
        {
            // The Platform constructor starts the App and prints its first screen, so after this
            // clear Start returns only that screen.
            screen.GetStringBuilder().Clear();
            phone = new Platform(screen);
            return screen.ToString();
        }

        // The commands' screens and alerts.
        protected string Run(string commands)
        {
            screen.GetStringBuilder().Clear();
            phone.Run(commands);
            return screen.ToString();
        }

        // The screen after the last command.
        protected string Run(string commands, out string last)
        {
            var all = Run(commands);
            // Print opens every screen with "== ", so the last screen begins at its last
            // occurrence.
            last = all.Substring(all.LastIndexOf("== "));
            return all;
        }

        protected static string Sms() => File.ReadAllText(Outbox);

        /// <summary>
        /// The pattern is anchored to the end of the outbox, so the code comes from the latest SMS.
        /// </summary>
        protected static string Otp() => Regex.Match(Sms(), @"is (\d{4})\.\s*$").Groups[1].Value;

        /// <summary>
        /// The mobile is "98765" plus the ID padded to five digits: ID 5 gives 9876500005, a number
        /// the tests type at login.
        /// </summary>
        protected static PROFILE Profile(int id, int status = 6, int agent = 0) => new PROFILE
        {
            ID = id, NAME = $"P{id}", MOBILE = $"98765{id:D5}", SEX = 1, AGE = "30",
            OCCUPATION = "Dev", CITY = "Pune", INCOME = "5L", STATUS = status, AGENTID = agent,
        };

        /// <summary>
        /// Stores 1 under key "11", the user type under "2" and the ID under "3", the values that
        /// decide which page Start opens.
        /// </summary>
        protected void Verified(int userType, int id)
        {
            Config("11", 1);
            Config("2", userType);
            Config("3", id);
        }
    }
}
