using Xamarin.Forms;
using Weldelia.Mobile.Helpers;

namespace Weldelia.Mobile.Views.ViewContent
{
    /// <summary>
    /// Row of the service request list; its BindingContext is an AtendimentoMobileModel.
    /// </summary>
    public partial class AtendimentoCell : ViewCell
    {
        public AtendimentoCell()
        {
            InitializeComponent();

            var cancelar = new MenuItem
            {
                Text = FormatHelper.GetString("Cancelar"),
                IsDestructive = true
            };
            // The page subscribed to "Cancelar" reads the request from this cell's BindingContext.
            cancelar.Clicked += (sender, e) => MessagingCenter.Send(this, "Cancelar");
            ContextActions.Add(cancelar);
        }
    }
}
