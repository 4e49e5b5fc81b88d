/*
 * Shows the user's favourite profiles, loading further pages from the local database as the end of
 * the list comes into view, and offers two context-menu actions for each profile. Both actions
 * post a transaction to the server made of the member's configured ID, the chosen profile's ID and
 * a status code. Only when the server replies true do they set that status on the profile, save it
 * locally and take it out of the Favourites collection of the page's ProfilesVM binding context.
 * The proposal action also adds the same instance to that view model's Proposals collection. The
 * paging index persists in configuration under a favourites-specific key between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using M.Models;

namespace M.Views
{
    public partial class Favourites : ContentPage
    {
        public Favourites()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs for every item the list shows but acts only when that item's ID equals the ID of
        /// the last profile loaded into Favourites, which is how reaching the bottom is detected.
        /// </summary>
        async void lstFavourites_ItemAppearing(System.Object sender, Xamarin.Forms.ItemVisibilityEventArgs e)
        {
            // With no ProfilesVM binding context, a new one is created here and assigned to the
            // page at the end of the load.
            ProfilesVM currentContext = this.BindingContext as ProfilesVM;

            if (currentContext == null)
            {
                currentContext = new ProfilesVM();
            }

            if (((PROFILE)e.Item).ID == currentContext.Favourites.Last().ID)
            {

                // Example: a stored page of 3 asks the database for page 4. If rows come back, the
                // stored page becomes 4. If none come back, it stays 3, so the next time the end
                // is reached page 4 is tried again.
                int _currentPage = Common.Helper.GetConfigValue<int>(Common.CONS.CNF_PAGE_PROFILES_FAVOURITES);
                var profiles = await App.Database.GetFavouriteListAsync(_currentPage + 1);
                foreach (var profile in profiles)
                {
                    currentContext.Favourites.Add(profile);
                }

                if (profiles != null && profiles.Count > 0)
                {
                    Common.Helper.SetConfigValue<int>(Common.CONS.CNF_PAGE_PROFILES_FAVOURITES, _currentPage + 1);
                }
                else
                {
                    Common.Helper.SetConfigValue<int>(Common.CONS.CNF_PAGE_PROFILES_FAVOURITES, _currentPage);
                }
                // This assignment only changes anything when a new view model was created above;
                // otherwise it is the same instance.
                this.BindingContext = currentContext;
            }
        }

        async void menuFavPropose_Clicked(System.Object sender, System.EventArgs e)
        {
            // Any exception from the connectivity check, the post or the save lands in the catch
            // below, which shows the generic error alert.
            try
            {
                // With no connection the handler alerts and returns before any server or database
                // work, so nothing changes.
                if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                {
                    await this.DisplayAlert("Alert", "Check your Internet Connection.", "Ok");
                    return;
                }

                // The menu item's CommandParameter carries the bound profile. Anything else yields
                // null, and the handler then does nothing.
                MenuItem mi = ((MenuItem)sender);
                Models.PROFILE selProfile = mi.CommandParameter as Models.PROFILE;
                Models.ProfilesVM currentContext = this.BindingContext as Models.ProfilesVM;

                if (selProfile != null)
                {
                    var saveRes = await Common.Helper.PostAPIAsync<Boolean, object>("https://app.example", "api/Profile/SaveTransaction", new
                    {
                        MEMBERID = Common.Helper.GetConfigValue<string>(Common.CONS.CNF_USER_ID),
                        TOID = selProfile.ID,
                        DATA = (int)Common.STATUS.PROPOSALSENT
                    });
                    // Local status, database and collections change only after a true reply; a
                    // false reply leaves the list as it was and shows the retry message.
                    if (saveRes)
                    {
                        // The status is set on the same instance held in Favourites, so the saved
                        // row and the moved list item are one object.
                        selProfile.STATUS = (int)Common.STATUS.PROPOSALSENT;
                        await App.Database.SaveProfileAsync(selProfile);
                        currentContext.Favourites.Remove(selProfile);
                        currentContext.Proposals.Add(selProfile);
                    }
                    else
                    {
                        await this.DisplayAlert("Alert", "Sorry we are unable to process your request now. Please try after some time or call our customer care.", "Ok");
                    }

                }

            }
            catch { await this.DisplayAlert("Alert", Common.CONS.ERROR_UNABLE_TO_PROCESS_REQUEST, "Ok"); }
        }
        /// <summary>
        /// Follows the same steps as the proposal action but sends and stores status 2 and only
        /// removes the profile from Favourites.
        /// </summary>
        async void MenuFavUnlike_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                {
                    await this.DisplayAlert("Alert", "Check your Internet Connection.", "Ok");
                    return;
                }

                MenuItem mi = ((MenuItem)sender);
                Models.PROFILE selProfile = mi.CommandParameter as Models.PROFILE;
                Models.ProfilesVM currentContext = this.BindingContext as Models.ProfilesVM;

                if (selProfile != null)
                {
                    var saveRes = await Common.Helper.PostAPIAsync<Boolean, object>("https://app.example", "api/Profile/SaveTransaction", new
                    {
                        MEMBERID = Common.Helper.GetConfigValue<string>(Common.CONS.CNF_USER_ID),
                        TOID = selProfile.ID,
                        DATA = 2
                    });
                    if (saveRes)
                    {
                        selProfile.STATUS = 2;
                        await App.Database.SaveProfileAsync(selProfile);
                        currentContext.Favourites.Remove(selProfile);
                    }
                    else
                    {
                        await this.DisplayAlert("Alert", "Sorry we are unable to process your request now. Please try after some time or call our customer care.", "Ok");
                    }

                }

            }
            catch { await this.DisplayAlert("Alert", Common.CONS.ERROR_UNABLE_TO_PROCESS_REQUEST, "Ok"); }
        }
    }
}
