/*
 * Lists proposal profiles, loading further pages from the local database as the end of the list
 * comes into view, and offers one context-menu action per profile. Paging reads the current page
 * from the config record returned by GetConfigByKeyAsync and parses its VALUE. It falls back to
 * page 0 when that value is blank or not a number, and writes the new index through
 * Helper.SetConfigValue. The action posts status 2 for the chosen profile to the server. Only on a
 * true reply does it save that status locally and remove the profile from the Proposals collection
 * of the page's ProfilesVM binding context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace M.Views
{
    public partial class Proposals : ContentPage
    {
        public Proposals()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Acts only when the appearing item's ID matches the last profile loaded into Proposals,
        /// meaning the bottom of the list was reached.
        /// </summary>
        async void lstContacts_ItemAppearing(System.Object sender, Xamarin.Forms.ItemVisibilityEventArgs e)
        {
            Models.ProfilesVM currentContext = this.BindingContext as Models.ProfilesVM;

            if (currentContext == null)
            {
                currentContext = new Models.ProfilesVM();
            }

            if (((M.Models.PROFILE)e.Item).ID == currentContext.Proposals.Last().ID)
            {

                // Example: a VALUE of "2" loads page 3; a blank or non-numeric VALUE leaves the
                // index at 0, so page 1 is loaded.
                int _currentPage = 0;
                var pageConfig = await App.Database.GetConfigByKeyAsync(Common.CONS.CNF_PAGE_PROFILES_PROPOSALS);
                if (!string.IsNullOrWhiteSpace(pageConfig.VALUE))
                {
                    int.TryParse(pageConfig.VALUE, out _currentPage);
                }

                var profiles = await App.Database.GetProposeListAsync(_currentPage + 1);
                foreach (var profile in profiles)
                {
                    currentContext.Proposals.Add(profile);
                }

                // Any non-empty result advances the index; an empty page keeps it.
                if (profiles != null && profiles.Count > 0)
                {
                    Common.Helper.SetConfigValue<int>(Common.CONS.CNF_PAGE_PROFILES_PROPOSALS, _currentPage + 1);
                }
                else
                {
                    Common.Helper.SetConfigValue<int>(Common.CONS.CNF_PAGE_PROFILES_PROPOSALS, _currentPage);
                }
                // Only changes the binding when a new view model was created above.
                this.BindingContext = currentContext;
            }

        }
        /// <summary>
        /// Checks connectivity first and returns without changes when offline. Any exception shows
        /// the generic error alert.
        /// </summary>
        async void menuContactUnlike_Clicked(System.Object sender, System.EventArgs e)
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
                    // The profile's status, its saved row and the list change only on a true
                    // reply. Otherwise the proposal stays listed and the retry message is shown.
                    if (saveRes)
                    {
                        selProfile.STATUS = 2;
                        await App.Database.SaveProfileAsync(selProfile);
                        currentContext.Proposals.Remove(selProfile);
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
