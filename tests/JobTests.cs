/*
 * Drives the real App through host command scripts and checks the printed screens and alerts,
 * local rows and config keys, the server's JSON state and the SMS outbox. Server state and local
 * rows are seeded before Start, since the app reads them while starting; later Run calls continue
 * on the same Platform from the page where the last one stopped.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Host;
using M.Common;
using M.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    // One test a job of shared/jobs.md, through the real App and pages, and the rules they rest on.
    public class JobTests : AppTest
    {
        /// <summary>
        /// Fills every field the profile form requires except the mobile number; picSex 0 selects
        /// the picker's first item by index.
        /// </summary>
        const string Fill = "set entryName Ravi\nset picSex 0\nset entryAge 30\nset entryOccupation Clerk\nset entryCity Pune\nset entryIncome 5L\n";

        /// <summary>
        /// With key "11" at 0, Login opens whatever the user type is; with 1, type 1 opens
        /// AgentProfiles and type 2 opens Landing.
        /// </summary>
        [Theory]
        [InlineData(0, 1, "== Login \"Verify your mobile number\"")]
        [InlineData(1, 1, "== AgentProfiles \"PROFILES\"")]
        [InlineData(1, 2, "== Landing")]
        public void Start_opens_the_page_of_the_login_state(int verified, int userType, string page)
        {
            Config("11", verified);
            Config("2", userType);
            Assert.StartsWith(page, Start());
        }

        [Fact]
        public void Agent_logs_in_with_the_sms_code()
        {
            // The server's GetAgent looks agents up by MOBILE, so the typed number must match; key
            // "3" then holds the agent's ID, 7.
            Server(new { agents = new[] { new { ID = 7, NAME = "Asha", MOBILE = "9876500001" } } });
            Start();
            Run("set entryMobileNumber 9876500001\ntap btnSendVerificationCode", out var screen);
            Assert.StartsWith("== LoginConfirm", screen);
            Assert.Contains("SMS to 9876500001: Dear Asha, Your Verification Code", Sms());
            Assert.Equal("7", Key("3"));
            Run($"set entryVerificationPin {Otp()}\ntap btnDone", out screen);
            Assert.StartsWith("== AgentProfiles \"PROFILES\"", screen);
            Assert.Equal("1", Key("11"));
        }

        [Fact]
        public void Login_checks_the_number_and_the_connection()
        {
            Start();
            // 12345 has only five digits; tbtnNxt with a valid number opens EditProfile with that
            // number locked.
            Assert.Contains("ALERT Alert: Invalid Mobile Number.", Run("set entryMobileNumber 12345\ntap btnSendVerificationCode"));
            Run("set entryMobileNumber 9876500009\ntap tbtnNxt", out var screen);
            Assert.StartsWith("== EditProfile", screen);
            Assert.Contains("Entry entryMobileNumber = 9876500009 (disabled)", screen);
            // No network at all: the host in a network namespace of its own.
            var host = Process.Start(new ProcessStartInfo("unshare", $"-n dotnet {typeof(Platform).Assembly.Location}")
            { RedirectStandardInput = true, RedirectStandardOutput = true });
            // Closing stdin ends the host's Run loop, so ReadToEnd returns. In a namespace of its
            // own the host has only a loopback interface, which GetIsNetworkAvailable does not
            // count.
            host.StandardInput.Write("set entryMobileNumber 9876500001\ntap btnSendVerificationCode\n");
            host.StandardInput.Close();
            Assert.Contains("ALERT Alert: Check your Internet Connection.", host.StandardOutput.ReadToEnd());
        }

        [Fact]
        public void Login_opens_privacy_and_terms()
        {
            Start();
            // No view is named Privacy, so the host taps the button whose text is Privacy; back
            // pops the page.
            Assert.StartsWith("== Privacy", Run("tap Privacy"));
            Assert.StartsWith("== Login", Run("back"));
            Assert.StartsWith("== Terms", Run("tap Terms"));
        }

        [Fact]
        public void Profile_user_confirms_the_sms_code()
        {
            Server(new { profiles = new[] { Profile(5) } });
            Start();
            Run("set entryMobileNumber 9876500005\ntap btnSendVerificationCode");
            Assert.Equal("P5", Db.Find<PROFILE>(5).NAME);
            var alerts = Run("set entryVerificationPin 12\ntap btnDone\nset entryVerificationPin 0000\ntap btnDone");
            Assert.Equal(2, Regex.Matches(alerts, "ALERT Alert: Invalid Verification Pin").Count);
            Run($"set entryVerificationPin {Otp()}\ntap btnDone", out var screen);
            Assert.StartsWith("== Landing", screen);
            Assert.Equal("1", Key("11"));
        }

        [Fact]
        public void New_user_registers_a_profile()
        {
            Server(new { profiles = new[] { Profile(1) } });
            Start();
            Run("set entryMobileNumber 9876500009\ntap btnSendVerificationCode");
            // Each tap adds one field, so the alerts come in form order, with age 17 refused
            // before 26 passes; the seventh tap, with every field set, saves.
            var alerts = Run("tap btnSubmit\nset entryName Meera\ntap btnSubmit\nset picSex 1\nset entryAge 17\ntap btnSubmit\nset entryAge 26\n"
                + "tap btnSubmit\nset entryOccupation Dev\ntap btnSubmit\nset entryCity Goa\ntap btnSubmit\nset entryIncome 9L\ntap btnSubmit", out var screen);
            Assert.Equal(new[] { CONS.ERROR_EMPTY_NAME, CONS.ERROR_EMPTY_GENDER, CONS.ERROR_INVALID_AGE18, CONS.ERROR_EMPTY_OCCUPATION, CONS.ERROR_EMPTY_CITY, CONS.ERROR_EMPTY_INCOME },
                Regex.Matches(alerts, "ALERT Alert: (.*)").Select(m => m.Groups[1].Value));
            Assert.StartsWith("== LoginConfirm", screen);
            // The server numbers the new profile 2, one above the highest ID, 1. Key "3" keeps
            // that ID, and a transaction runs from 2 to profile 1.
            Assert.Equal("9876500009", (string)ServerProfile(2)["MOBILE"]);
            Assert.Equal("2", Key("3"));
            Assert.Contains("SMS to 9876500009: Dear Meera", Sms());
            Assert.Equal(Otp(), Key("4"));
            Assert.True(Sent(2, 1, 0));
        }

        [Fact]
        public void Server_refusal_is_shown_as_its_message()
        {
            // Profile 1's mobile is 9876500001, the number typed below, so the server refuses the
            // save with a 204.
            Server(new { profiles = new[] { Profile(1, agent: 7) } });
            Verified(1, 7);
            Start();
            var screen = Run("tap tbtnAdd\nset entryMobileNumber 9876500001\n" + Fill + "tap btnSubmit");
            // .NET's HttpClient reads no body from a 204, so the message shown is empty.
            Assert.Contains("ALERT Alert: \n", screen);
            Assert.Single(ServerState["profiles"].AsArray());
        }

        [Fact]
        public void Profile_user_edits_own_profile()
        {
            Server(new { profiles = new[] { Profile(1), Profile(2) } });
            Db.Insert(Profile(1));
            Verified(2, 1);
            Start();
            // Saving from the PROFILE tab updates the server copy and leaves a transaction with
            // data 8 from profile 1 to profile 2.
            Assert.Contains("ALERT Success: " + CONS.SUCCESS_PROFILE_UPDATED, Run("tab PROFILE\nset entryCity Goa\ntap btnSubmit"));
            Assert.Equal("Goa", (string)ServerProfile(1)["CITY"]);
            Assert.True(Sent(1, 2, 8));
            // A second save on the same page sends the form's values too.
            Run("set entryCity Agra\ntap btnSubmit");
            Assert.Equal("Agra", (string)ServerProfile(1)["CITY"]);
        }

        [Fact]
        public void Photo_goes_with_the_save()
        {
            Server(new { profiles = new[] { Profile(1) } });
            Db.Insert(Profile(1));
            Verified(2, 1);
            var photo = Path.GetTempFileName();
            System.Environment.SetEnvironmentVariable("MEDIA_PHOTO", photo);
            Start();
            File.WriteAllBytes(photo, new byte[] { 1, 2, 3 });
            // The host takes the line after tap photo, Take Photo, as the sheet's choice; the
            // camera then returns the MEDIA_PHOTO file.
            Run("tab PROFILE\ntap photo\nTake Photo\ntap btnSubmit");
            // The bytes 1, 2, 3 reach the server as base64 AQID, and the single byte 4 later as
            // BA==.
            Assert.Equal("AQID", (string)ServerProfile(1)["PHOTO"]);
            Run("tap photo\nClear Photo\ntap btnSubmit");
            Assert.Null(ServerProfile(1)["PHOTO"]);
            File.WriteAllBytes(photo, new byte[] { 4 });
            Run("tap photo\nChoose Photo\ntap btnSubmit");
            Assert.Equal("BA==", (string)ServerProfile(1)["PHOTO"]);
            System.Environment.SetEnvironmentVariable("MEDIA_PHOTO", null);
        }

        [Fact]
        public void Landing_applies_downloaded_transactions()
        {
            var changed = Profile(11);
            changed.NAME = "New name";
            // Code 0 fetches 10, 8 re-fetches 11, 1 is stored as 2, 4 as it is, 15 is not held here,
            // 14 is inactive; 99 is on no server, so its save fails and the stored ID stays before it.
            Server(new
            {
                profiles = new[] { Profile(10, 7), changed },
                transactions = new[] { (1, 10, 0), (2, 11, 8), (3, 12, 1), (4, 13, 4), (5, 15, 3), (6, 14, 3), (7, 99, 0), (8, 13, 3) }
                    .Select(t => new { ID = t.Item1, FROM = t.Item2, TO = 1, DATA = t.Item3 }),
            });
            Db.InsertAll(new[] { Profile(11), Profile(12), Profile(13), Profile(14, 5) });
            Verified(2, 1);
            Start();
            Assert.Equal(7, Db.Find<PROFILE>(10).STATUS);
            Assert.Equal("New name", Db.Find<PROFILE>(11).NAME);
            // Transaction 8 comes after the failing 7, so profile 13 keeps the 4 from transaction
            // 4, and key "12" stays at 6.
            Assert.Equal(new[] { 2, 4, 5 }, new[] { 12, 13, 14 }.Select(id => Db.Find<PROFILE>(id).STATUS));
            Assert.Equal("6", Key("12"));
        }

        [Fact]
        public void Proposals_page_in_and_unlike_removes_the_row()
        {
            Db.InsertAll(Enumerable.Range(101, 25).Select(id => Profile(id, 1)));
            Verified(2, 1);
            // Row 24 shows all 25 proposals listed. Key "8" at 1 shows the list loaded one more
            // page as the host sent CellAppearing for each new row.
            Assert.Contains("Row lstContacts 24: P125", Start());
            Assert.Equal("1", Key("8"));
            // Unlike drops P101 from the list, sets its local status to 2 and sends data 2 from
            // user 1 to profile 101.
            Assert.DoesNotContain(": P101 |", Run("menu lstContacts 0 Unlike"));
            Assert.Equal(2, Db.Find<PROFILE>(101).STATUS);
            Assert.True(Sent(1, 101, 2));
        }

        [Fact]
        public void Favourites_page_in_propose_and_unlike()
        {
            Db.InsertAll(Enumerable.Range(101, 21).Select(id => Profile(id, 7)));
            Verified(2, 1);
            Start();
            Assert.Contains("Row lstFavourites 20: P121", Run("tab FAVOURITES"));
            Assert.Equal("1", Key("9"));
            // Propose sets P101 to status 1, then Unlike on the new row 0 sets P102 to 2, so P103
            // heads the list and P101 moves to the proposals.
            Run("menu lstFavourites 0 Propose\nmenu lstFavourites 0 Unlike", out var screen);
            Assert.Contains("Row lstFavourites 0: P103", screen);
            Assert.Equal(new[] { 1, 2 }, new[] { 101, 102 }.Select(id => Db.Find<PROFILE>(id).STATUS));
            Assert.True(Sent(1, 101, 1) && Sent(1, 102, 2));
            Assert.Contains("Row lstContacts 0: P101", Run("tab PROPOSALS"));
        }

        [Fact]
        public void Agent_list_downloads_and_pages()
        {
            // The download keeps only agent 7's 22 profiles, and key "5" ends at 22, the highest
            // ID received.
            Server(new { profiles = Enumerable.Range(1, 22).Select(id => Profile(id, agent: 7)).Append(Profile(23, agent: 8)) });
            Verified(1, 7);
            Start();
            Assert.Equal(22, Db.Table<PROFILE>().Count());
            Assert.Equal("22", Key("5"));
            // A second Start opens a new App over the filled table; key "10" at 1 shows one
            // further page was loaded.
            Assert.Contains("Row lstProfiles 21: P22", Start());
            Assert.Equal("1", Key("10"));
        }

        [Fact]
        public void Agent_adds_a_profile()
        {
            Server(new { profiles = new[] { Profile(1, agent: 7) } });
            Verified(1, 7);
            Start();
            // The first submit, with no mobile, gives the alert; the second saves profile 2 under
            // agent 7 and returns to the list.
            var all = Run("tap tbtnAdd\ntap btnSubmit\nset entryMobileNumber 9876500002\n" + Fill + "tap btnSubmit", out var screen);
            Assert.Contains("ALERT Alert: Invalid Mobile Number.", all);
            Assert.StartsWith("== AgentProfiles", screen);
            Assert.Equal(7, (int)ServerProfile(2)["AGENTID"]);
            Assert.Contains("SMS to 9876500002: Dear Ravi, You have been registered", Sms());
            Assert.True(Sent(2, 1, 0));
        }

        [Fact]
        public void Agent_edits_a_profile()
        {
            Server(new { profiles = new[] { Profile(1, agent: 7), Profile(2) } });
            Db.Insert(Profile(1, agent: 7));
            Verified(1, 7);
            Start();
            Run("menu lstProfiles 0 Edit\nset entryCity Goa\ntap btnSubmit", out var screen);
            Assert.StartsWith("== AgentProfiles", screen);
            Assert.Equal("Goa", (string)ServerProfile(1)["CITY"]);
            Assert.True(Sent(1, 2, 8));
        }

        [Fact]
        public void Agent_deactivates_a_profile()
        {
            Server(new { profiles = new[] { Profile(1, agent: 7) } });
            Db.Insert(Profile(1, agent: 7));
            Verified(1, 7);
            Start();
            // Deactivate stores status 5 locally and on the server, and the row goes because
            // GetProfileListAsync leaves out inactive profiles.
            Assert.DoesNotContain("Row lstProfiles", Run("menu lstProfiles 0 Deactivate"));
            Assert.Equal(5, (int)ServerProfile(1)["STATUS"]);
            Assert.Equal(5, Db.Find<PROFILE>(1).STATUS);
        }

        [Fact]
        public void Mobile_entry_keeps_ten_characters()
        {
            Verified(1, 7);
            Start();
            // The host assigns Text whole, so the app itself cuts the 14 characters to the first
            // ten.
            Assert.Contains("Entry entryMobileNumber = 9876500002\n", Run("tap tbtnAdd\nset entryMobileNumber 98765000021234"));
        }

        [Fact]
        public void Helper_gives_defaults_for_missing_keys()
        {
            Start();
            Assert.Equal(0, Helper.GetJObjectValue<int>(new JObject(), "ID"));
            Assert.Null(Helper.GetConfigValue<string>("404"));
        }
    }
}
