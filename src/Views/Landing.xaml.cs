/*
 * Each time the tabbed page appears, downloads the transactions addressed to this user, sending
 * the stored last-synced transaction ID, and applies them to the local profile database in order.
 * A NEW transaction fetches the sender's profile from the server and saves it. UPDATE re-fetches a
 * profile already held locally, and any other code becomes that profile's status, with
 * PROPOSALSENT recorded as PROPOSALRECEIVED. After each applied transaction its ID is stored at
 * once. A save that writes no rows stops the loop, leaving that transaction to be handled on a
 * later appearance. Exceptions are swallowed, so a failed sync leaves the page usable and the
 * stored ID unchanged.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using M.Models;

namespace M.Views
{
    public partial class Landing : TabbedPage
    {
        public Landing()
        {
            InitializeComponent();
            // Subscribed in the constructor, so the sync runs on every Appearing event, not just
            // the first one.
            this.Appearing += async (object sender, EventArgs e) =>
            {
                try
                {
                    // TOID is this user's configured ID and LASTTRANSID the last transaction
                    // applied so far. Each returned JSON object is read through its FROM, DATA and
                    // ID fields.
                    var transactions = await Common.Helper.PostAPIAsync<List<Newtonsoft.Json.Linq.JObject>, object>("https://app.example", "api/Profile/DownloadTransaction", new
                    {
                        TOID = Common.Helper.GetConfigValue<int>(Common.CONS.CNF_USER_ID),
                        LASTTRANSID = Common.Helper.GetConfigValue<int>(Common.CONS.CNF_LAST_TRAN_SYNC_ID)
                    }
                   );
                    // A null response means there is nothing to apply this time.
                    if (transactions != null)
                    {
                        foreach (var trans in transactions)
                        {
                            var fromId = Common.Helper.GetJObjectValue<int>(trans, "FROM");
                            var data = Common.Helper.GetJObjectValue<int>(trans, "DATA");
                            if (data == (int)Common.STATUS.NEW)
                            {
                                //New Profile
                                var profile = await Common.Helper.PostAPIAsync<PROFILE, string>("https://app.example", "api/Profile/GetProfileById", fromId.ToString()
                                );
                                // A result below 1 means no row was written. The loop then stops
                                // before storing this transaction's ID, so it is requested again
                                // later.
                                var saveRes = await App.Database.SaveProfileAsync(profile);
                                if (saveRes < 1)
                                {
                                    break;
                                }
                                else
                                {
                                    // The ID is stored after each success rather than once at the
                                    // end. Example: with transactions 10, 11 and 12, if saving 12
                                    // fails the stored ID is 11.
                                    var transID = Common.Helper.GetJObjectValue<int>(trans, "ID");
                                    Common.Helper.SetConfigValue<int>(Common.CONS.CNF_LAST_TRAN_SYNC_ID, transID);
                                }
                            }
                            else
                            {
                                // Only a NEW transaction creates a profile; every other code acts
                                // on a copy already in the local database.
                                var profile = await App.Database.GetProfileByIDAsync(fromId);
                                    // Profiles not held here or with STATUS 5 are left
                                    // unchanged, but their transaction is still marked as done below.
                                    if (profile != null && profile.STATUS != (int)Common.STATUS.INACTIVE)
                                    {
                                        if (data == (int)Common.STATUS.UPDATE)
                                        {
                                            //Profile Has been Updated by other person.   
                                            var updatedProfile = await Common.Helper.PostAPIAsync<PROFILE, string>("https://app.example", "api/Profile/GetProfileById", fromId.ToString()
                                );
                                            var saveRes = await App.Database.SaveProfileAsync(updatedProfile);
                                            if (saveRes < 1)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                var transID = Common.Helper.GetJObjectValue<int>(trans, "ID");
                                                Common.Helper.SetConfigValue<int>(Common.CONS.CNF_LAST_TRAN_SYNC_ID, transID);
                                            }
                                        }
                                        else
                                        {
                                            if(data == (int)Common.STATUS.PROPOSALSENT)
                                            {
                                                // The sender's PROPOSALSENT is recorded from this
                                                // user's side as a received proposal.
                                                data = (int)Common.STATUS.PROPOSALRECEIVED;
                                            }
                                            // Any other code is copied unchanged as the profile's
                                            // status.
                                            profile.STATUS = data;
                                            var saveRes = await App.Database.SaveProfileAsync(profile);
                                            if (saveRes < 1)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                var transID = Common.Helper.GetJObjectValue<int>(trans, "ID");
                                                Common.Helper.SetConfigValue<int>(Common.CONS.CNF_LAST_TRAN_SYNC_ID, transID);
                                            }
                                        }
                                    }
                                else
                                {
                                    var transID = Common.Helper.GetJObjectValue<int>(trans, "ID");
                                    Common.Helper.SetConfigValue<int>(Common.CONS.CNF_LAST_TRAN_SYNC_ID, transID);
                                }
                            }

                        }
                    }
                }
                catch (Exception)
                {

                }
            };
        }
    }
}
