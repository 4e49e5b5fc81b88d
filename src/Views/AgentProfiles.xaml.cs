/*
 * Lists an agent's profiles and keeps the local database in step with the server. Each time the
 * page appears, it downloads profiles newer than a stored sync marker and saves them locally. As
 * the list scrolls to its last item, the next page is read from the local database and appended to
 * the view model's Profiles collection. Context-menu items deactivate a profile through the server
 * or open it for editing, and the toolbar add button opens a blank EditProfile for the current
 * agent. The sync marker and current page number live in app config, so they carry over between
 * page visits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using M.Models;
using M.Common;
using Plugin.Connectivity;

namespace M.Views
{
    public partial class AgentProfiles : ContentPage
    {
        public AgentProfiles()
        {
            InitializeComponent();
            // The add command passes only the agent ID, so EditProfile builds a new, empty profile
            // owned by that agent.
            tbtnAdd.Command = new Command(async () =>
            {
                int AgentID = Helper.GetConfigValue<int>(CONS.CNF_USER_ID);
                await Navigation.PushAsync(new EditProfile(AgentID) { Title = "PROFILES" });
            });
            // Runs on every appearance, so each visit pulls only profiles after the stored sync
            // marker; any failure, including no network, is silently ignored and the list keeps
            // what the local database already holds.
            Appearing += async (sender, e) =>
            {
                try
                {
                    var _AgentID = Helper.GetConfigValue<int>(CONS.CNF_USER_ID);
                    int _lastSyncid = Helper.GetConfigValue<int>(CONS.CNF_LAST_AGENT_PROFILE_DOWNLOAD_SYNC_ID);
                    var _profilelst = await Helper.PostAPIAsync<List<PROFILE>, object>("https://talrerix.example", "api/Profile/DownloadAgentProfiles", new { agentid = _AgentID.ToString(), lastsync = _lastSyncid.ToString() });
                    if (_profilelst != null)
                    {
                        // Profiles are saved in the order returned and the marker advances per
                        // saved row; the loop stops at the first save that does not report one
                        // affected row, so a later visit retries from there. Example: IDs 5, 6, 7
                        // with the save of 7 failing leaves the marker at 6.
                        foreach (var pro in _profilelst)
                        {
                            var _result = await App.Database.SaveProfileAsync(pro);
                            if (_result != 1) { break; }
                            _lastSyncid = pro.ID;

                        }
                        // Written even when the list is empty, in which case the marker is stored
                        // unchanged.
                        Helper.SetConfigValue<int>(CONS.CNF_LAST_AGENT_PROFILE_DOWNLOAD_SYNC_ID, _lastSyncid);
                    }
                }
                catch (Exception) { }
            };
        }
        private async void lstProfiles_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            try
            {
                // Falling back to a fresh view model lets the method run when no binding context
                // is set; any exception here, such as calling Last on an empty collection, is
                // swallowed.
                var currentContext = this.BindingContext as AgentProfilesVM;
                if (currentContext == null) { currentContext = new AgentProfilesVM(); }
                var item = (PROFILE)e.Item;
                // Loading is triggered only when the last item in the bound collection becomes
                // visible, which gives incremental scrolling.
                if (item.ID == currentContext.Profiles.Last().ID)
                {
                    int _currentPage = Helper.GetConfigValue<int>(CONS.CNF_PAGE_AGENT_PROFILES);
                    // The page number comes from config, so paging continues where the previous
                    // load stopped; the search text filters the query.
                    var _profilelst = await App.Database.GetProfileListAsync(_currentPage + 1, currentContext.SearchedText);
                    if (_profilelst != null)
                    {
                        foreach (var profile in _profilelst)
                        {
                            currentContext.Profiles.Add(profile);
                        }
                        // The counter advances only when rows came back, so an empty page is asked
                        // for again on the next scroll to the end. Example: page 2 stored and page
                        // 3 returning rows makes config 3.
                        if (_profilelst.Count > 0)
                        {
                            Helper.SetConfigValue<int>(CONS.CNF_PAGE_AGENT_PROFILES, _currentPage + 1);
                        }
                        else
                        {
                            Helper.SetConfigValue<int>(CONS.CNF_PAGE_AGENT_PROFILES, _currentPage);
                        }
                        this.BindingContext = currentContext;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        private async void menuDeactivate_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    await DisplayAlert("Alert", "Check your Internet Connection.", "Ok");
                    return;
                }
                var menuItem = (MenuItem)sender;
                PROFILE selProfile = menuItem.CommandParameter as PROFILE;
                var currentContext = this.BindingContext as AgentProfilesVM;
                //save to web
                selProfile.STATUS = (int)STATUS.INACTIVE;
                var savedProfile = await Helper.PostAPIAsync<PROFILE, PROFILE>("https://talrerix.example", "api/Profile/SaveProfile", selProfile);
                // Only a non-null server reply counts as success; the returned copy is written
                // locally, and only then is the item removed from the list.
                if (savedProfile != null)
                {
                    await App.Database.SaveProfileAsync(savedProfile);
                }
                else
                {
                    await DisplayAlert("Alert", "Sorry we are unable to process your request now. Please try after some time or call our customer care.", "Ok");
                    return;
                }
                currentContext.Profiles.Remove(selProfile);
            }
            catch (Exception)
            {
                await DisplayAlert("Alert", CONS.ERROR_UNABLE_TO_PROCESS_REQUEST, "Ok");
            }
        }
        private async void menuEdit_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    await DisplayAlert("Alert", "Check your Internet Connection.", "Ok");
                    return;
                }
                var menuItem = (MenuItem)sender;
                // CommandParameter carries the bound profile of the tapped row; without one
                // nothing happens.
                PROFILE selProfile = menuItem.CommandParameter as PROFILE;
                if (selProfile != null)
                {
                    int AgentID = Helper.GetConfigValue<int>(CONS.CNF_USER_ID);
                    // Argument order is agent ID then profile ID, matching the two-int EditProfile
                    // constructor that loads the profile and sets edit mode.
                    await Navigation.PushAsync(new EditProfile(AgentID, selProfile.ID) { Title = "PROFILES" });
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
