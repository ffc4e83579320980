/*
 * Builds the context actions for one attachment row each time the row is bound to a
 * CompromissoAnexoMobileModel. Edit and remove actions are offered only to an admin or to the user
 * whose id equals the item's UsuarioId. Choosing an action publishes the bound item through
 * MessagingCenter under "Editar" or "Remover".
 */
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.MobileModels;
using DLToolkit.PageFactory;
using Xamarin.Forms;

namespace Weldelia.Mobile.Views.ViewContent
{
    public partial class CompromissoAnexoCell : WeldeliaViewCell
    {
        public CompromissoAnexoCell(bool admin, long userId)
        {
            Admin = admin;
            UserId = userId;
            InitializeComponent();
        }

        public bool Admin { get; set; }

        public long UserId { get; set; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var item = BindingContext as CompromissoAnexoMobileModel;
            if (item == null) return;

            // Cleared first so a recycled cell neither keeps the previous item's actions nor
            // collects duplicates; a cell whose item fails the owner check ends with no actions.
            ContextActions.Clear();

            if (Admin || item.UsuarioId == UserId)
            {
                ContextActions.Add(new MenuItem
                {
                    Text = FormatHelper.GetString("Editar"),
                    Icon = "edit",
                    Command = new Command(() =>
                    {
                        // BindingContext is cast when the command runs, so the message carries
                        // whichever item is bound at that moment.
                        Xamarin.Forms.MessagingCenter.Send((CompromissoAnexoMobileModel)BindingContext, "Editar");
                    })
                });
                ContextActions.Add(new MenuItem
                {
                    Text = FormatHelper.GetString("Remover"),
                    IsDestructive = true,
                    Icon = "delete",
                    Command = new Command(() =>
                    {
                        Xamarin.Forms.MessagingCenter.Send((CompromissoAnexoMobileModel)BindingContext, "Remover");
                    })
                });
            }
        }
    }
}
