/*
 * Code-behind for a XAML page that only loads its markup.
 */
using Xamarin.Forms;

namespace M.Views
{
    public partial class Terms : ContentPage
    {
        public Terms()
        {
            InitializeComponent();
        }
    }
}
