/*
 * Shows a page whose content comes entirely from its XAML layout.
 */
using Xamarin.Forms;

namespace M.Views
{
    public partial class Privacy : ContentPage
    {
        public Privacy()
        {
            InitializeComponent();
        }
    }
}
