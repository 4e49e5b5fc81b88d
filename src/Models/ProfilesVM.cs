using System.Collections.ObjectModel;
using M.Common;

namespace M.Models
{
    // The lists of the Landing tabs, each starting with its first page; the paging handlers read
    // the page keys stored here.
    public class ProfilesVM
    {
        public ObservableCollection<PROFILE> Proposals { get; }
        public ObservableCollection<PROFILE> Favourites { get; }

        public ProfilesVM()
        {
            Proposals = new ObservableCollection<PROFILE>(App.Database.GetProposeListAsync(0).Result);
            Favourites = new ObservableCollection<PROFILE>(App.Database.GetFavouriteListAsync(0).Result);
            Helper.SetConfigValue<int>(CONS.CNF_PAGE_PROFILES_PROPOSALS, 0);
            Helper.SetConfigValue<int>(CONS.CNF_PAGE_PROFILES_FAVOURITES, 0);
        }
    }

    // The agent's list of the profiles they registered, starting with its first page.
    public class AgentProfilesVM
    {
        public string SearchedText { get; set; }
        public ObservableCollection<PROFILE> Profiles { get; }

        public AgentProfilesVM()
        {
            Profiles = new ObservableCollection<PROFILE>(App.Database.GetProfileListAsync(0, SearchedText).Result);
            Helper.SetConfigValue<int>(CONS.CNF_PAGE_AGENT_PROFILES, 0);
        }
    }
}
