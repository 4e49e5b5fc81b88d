/*
 * Picks the start page from two stored config values and, on first access, opens one local SQLite
 * database shared by the whole app. Later reads of Database return that same instance.
 */
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Net.Http;
using M.Common;
using M.Data;
using M.Views;
using Xamarin.Forms;


namespace M
{
  public partial class App : Application
  {
    /// <summary>
    /// Static, so it is shared by every App instance. It stays null until Database is first read.
    /// </summary>
    private static SQLiteDB database;

    public App()
    {
      this.InitializeComponent();
      int pinVerified = Helper.GetConfigValue<int>(CONS.CNF_USER_PIN_VERIFIED);
      int userType = Helper.GetConfigValue<int>(CONS.CNF_USER_TYPE);
      // Zero or below opens verification first, so the user type only counts after that check passes.
      if (pinVerified <= 0)
        this.MainPage = new NavigationPage(new Login()
        {
          Title = "Verify your mobile number"
        });
      else if (userType == CONS.USER_TYPE_AGNET)
        this.MainPage = new NavigationPage(new AgentProfiles()
        {
          Title = "PROFILES"
        });
      else
        this.MainPage = new Landing();
    }

    public static SQLiteDB Database
    {
      get
      {
        if (App.database == null)
          App.database = new SQLiteDB(DependencyService.Get<IFileHelper>().GetLocalFilePath("mdb.db"));
        return App.database;
      }
    }
  }
}
