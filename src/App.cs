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
    private static SQLiteDB database;

    public App()
    {
      this.InitializeComponent();
      int configValue1 = Helper.GetConfigValue<int>("11");
      int configValue2 = Helper.GetConfigValue<int>("2");
      // Zero or below opens verification first, so "2" only takes effect after that check passes.
      if (configValue1 <= 0)
        this.MainPage = (Page) new NavigationPage((Page) new Login()
        {
          Title = "Verify your mobile number"
        });
      else if (configValue2 == 1)
        this.MainPage = (Page) new NavigationPage((Page) new AgentProfiles()
        {
          Title = "PROFILES"
        });
      else
        this.MainPage = (Page) new Landing();
    }

    public static SQLiteDB Database
    {
      get
      {
        // Created on first access from the platform's local file path; later calls return that
        // same instance.
        if (App.database == null)
          App.database = new SQLiteDB(DependencyService.Get<IFileHelper>().GetLocalFilePath("mdb.db"));
        return App.database;
      }
    }
  }
}
