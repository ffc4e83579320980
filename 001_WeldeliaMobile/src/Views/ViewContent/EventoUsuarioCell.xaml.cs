using Weldelia.Mobile.Library;

namespace Weldelia.Mobile.Views.ViewContent
{
    /// <summary>
    /// Row of an event's confirmed attendees; its BindingContext is an EventoUsuarioModel.
    /// </summary>
    public partial class EventoUsuarioCell : NoSelectedViewCell
    {
        public EventoUsuarioCell()
        {
            InitializeComponent();
        }
    }
}
