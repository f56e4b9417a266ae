/*
 * Code-behind for a content page that only loads its layout from XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace meltaza.Views.Computers
{
    public partial class SegmentPage : ContentPage
    {
        public SegmentPage()
        {
            InitializeComponent();
        }
    }
}
