using Xamarin.Forms;

namespace Weldelia.Mobile.Views.ViewContent
{
    /// <summary>
    /// Group header of a grouped list; its BindingContext is the group, shown by its Key.
    /// </summary>
    public partial class HeaderGroupCell : ViewCell
    {
        public HeaderGroupCell()
        {
            InitializeComponent();
        }
    }
}
