using Xamarin.Forms;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.Helpers;

namespace Weldelia.Mobile.Views.ViewContent
{
    /// <summary>
    /// Row of the blocked users list; its BindingContext is a UsuarioBloqueioModel.
    /// </summary>
    public partial class BloqueadoCell : NoSelectedViewCell
    {
        public BloqueadoCell()
        {
            InitializeComponent();

            var remover = new MenuItem
            {
                Text = FormatHelper.GetString("Remover"),
                Icon = "delete",
                IsDestructive = true
            };
            // Removing is left to the page subscribed to "Apagar", which reads the blocked user
            // from this cell's BindingContext.
            remover.Clicked += (sender, e) => MessagingCenter.Send(this, "Apagar");
            ContextActions.Add(remover);
        }
    }
}
