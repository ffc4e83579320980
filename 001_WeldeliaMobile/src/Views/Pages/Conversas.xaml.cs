/*
 * Connects a conversation list page to its ConversaUsuarioViewModel. Taps and menu actions from
 * ConversaCell rows arrive as MessagingCenter messages, and each is forwarded to the matching view
 * model command after a CanExecute check. Subscriptions are added in OnAppearing and removed in
 * OnDisappearing, so the page reacts only while it is shown. Binding a view model starts its Init
 * on a background task, and picking a row in the list opens it through the same command as the
 * Selected message.
 */
using Xamarin.Forms;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.Views.ViewContent;
using Weldelia.Mobile.Views.ViewModels;
using DLToolkit.PageFactory;
using System;
using Plugin.LocalNotifications;
using System.Threading.Tasks;


namespace Weldelia.Mobile.Views.Pages
{
    public partial class Conversas : ContentPage, IBasePage<ConversaUsuarioViewModel>
    {
        public Conversas()
        {
            this.InitializeComponent();

            // Shows the navigation bar and sets an empty back-button title, so a page pushed on
            // top of this one shows no text beside its back arrow.
            NavigationPage.SetHasNavigationBar(this, true);
            NavigationPage.SetBackButtonTitle(this, string.Empty);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                //Limpar as notificações
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // The delegate is queued to the main thread and runs after OnAppearing
                        // returns, outside the surrounding catch, so this inner try drops any
                        // failure when cancelling the notification with id 0.
                        CrossLocalNotifications.Current.Cancel(0);
                    }
                    catch { }
                });


                MessagingCenter.Unsubscribe<ConversaViewPage>(this, "Update");

                // A null source accepts messages from any ConversaCell. A BindingContext that is
                // not a ConversaMobileModel becomes null through the as cast and is ignored. The
                // handlers below repeat this pattern for other commands.
                MessagingCenter.Subscribe<ConversaCell>(this, "Selected", send =>
                {
                    var contexto = (send.BindingContext as ConversaMobileModel);
                    if (contexto != null && this.GetPageModel().AbrirCommand.CanExecute(contexto))
                        this.GetPageModel().AbrirCommand.Execute(contexto);
                }, null);

                MessagingCenter.Subscribe<ConversaCell>(this, "Menu", send =>
                {
                    var contexto = (send.BindingContext as ConversaMobileModel);
                    if (contexto != null && this.GetPageModel().MenuCommand.CanExecute(contexto))
                        this.GetPageModel().MenuCommand.Execute(contexto);
                }, null);

                MessagingCenter.Subscribe<ConversaCell>(this, "Perfil", send =>
                {
                    var contexto = (send.BindingContext as ConversaMobileModel);
                    if (contexto != null && this.GetPageModel().PerfilCommand.CanExecute(contexto))
                        this.GetPageModel().PerfilCommand.Execute(contexto);
                }, null);

                MessagingCenter.Subscribe<ConversaCell>(this, "AddFavorito", send =>
                {
                    var contexto = (send.BindingContext as ConversaMobileModel);
                    if (contexto != null && this.GetPageModel().AdicionarFavoritoCommand.CanExecute(contexto))
                        this.GetPageModel().AdicionarFavoritoCommand.Execute(contexto);
                }, null);


                MessagingCenter.Subscribe<ConversaCell>(this, "LimparConversa", send =>
                {
                    var contexto = (send.BindingContext as ConversaMobileModel);
                    if (contexto != null && this.GetPageModel().LimparConversaCommand.CanExecute(contexto))
                        this.GetPageModel().LimparConversaCommand.Execute(contexto);
                }, null);

                MessagingCenter.Subscribe<ConversaCell>(this, "BloquearUsuario", send =>
                {
                    var contexto = (send.BindingContext as ConversaMobileModel);
                    if (contexto != null && this.GetPageModel().BloquearCommand.CanExecute(contexto))
                        this.GetPageModel().BloquearCommand.Execute(contexto);
                }, null);
            }
            catch (Exception) { }
        }

        protected override void OnDisappearing()
        {
            try
            {
                // Removes the six keys subscribed in OnAppearing; without this, a page shown again
                // could register a second handler per key.
                MessagingCenter.Unsubscribe<ConversaCell>(this, "Selected");
                MessagingCenter.Unsubscribe<ConversaCell>(this, "Menu");
                MessagingCenter.Unsubscribe<ConversaCell>(this, "Perfil");
                MessagingCenter.Unsubscribe<ConversaCell>(this, "AddFavorito");
                MessagingCenter.Unsubscribe<ConversaCell>(this, "LimparConversa");
                MessagingCenter.Unsubscribe<ConversaCell>(this, "BloquearUsuario");

                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "OnDisappearing", ex, false);
            }

            base.OnDisappearing();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // GetPageModel is null while no view model is bound. Init is started on a thread-pool
            // task and not awaited, so this override returns at once.
            var da = this.GetPageModel();
            if (da == null) return;
            Task.Factory.StartNew(da.Init);
        }

        void List_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                var item = e.SelectedItem as ConversaMobileModel;

                if (item != null && this.GetPageModel().AbrirCommand.CanExecute(item))
                    this.GetPageModel().AbrirCommand.Execute(item);

                // Clearing the selection lets the same row be tapped again. The event this raises
                // carries a null SelectedItem, which the null check skips.
                List.SelectedItem = null;
            }
            catch (System.Exception ex)
            {
                ErrorHelper.TratarErro(this, "ItemSelected", ex, false);
            }
        }
    }
}
