using Xamarin.Forms;

namespace Weldelia.Mobile.Views.ViewContent
{
    /// <summary>
    /// Row of the city search; its BindingContext is a CidadeModel.
    /// </summary>
    public partial class CidadeCell : ViewCell
    {
        public CidadeCell()
        {
            InitializeComponent();
        }
    }
}
