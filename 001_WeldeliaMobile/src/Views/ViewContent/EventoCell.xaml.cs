using Xamarin.Forms;

namespace Weldelia.Mobile.Views.ViewContent
{
    /// <summary>
    /// Row of the event list; its BindingContext is an EventoMobileModel.
    /// </summary>
    public partial class EventoCell : ViewCell
    {
        public EventoCell()
        {
            InitializeComponent();
        }
    }
}
