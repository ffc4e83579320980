/*
 * Drives the group conversation list in the same way as the user conversation list, bound to
 * ConversaGrupoViewModel. ConversaCell messages are routed to the view model's commands while the
 * page is shown, and Init starts on a background task once a view model is bound. Only the
 * Selected, Menu, Perfil and LimparConversa actions are handled here. Failures in the lifecycle
 * methods are passed to ErrorHelper rather than dropped.
 */
using Xamarin.Forms;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.Views.ViewContent;
using Weldelia.Mobile.Views.ViewModels;
using DLToolkit.PageFactory;
using System;
using System.Threading.Tasks;
using Plugin.LocalNotifications;

namespace Weldelia.Mobile.Views.Pages
{
    public partial class Grupos : ContentPage, IBasePage<ConversaGrupoViewModel>
    {
        public Grupos()
        {
            this.InitializeComponent();

            try
            {
                NavigationPage.SetHasNavigationBar(this, true);
                NavigationPage.SetBackButtonTitle(this, string.Empty);
            }
            catch (System.Exception ex)
            {
                ErrorHelper.TratarErro(this, "Load", ex, false);
            }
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
                        // Cancels the local notification with id -3. The delegate runs later on
                        // the main thread, so only its inner try covers this call.
                        CrossLocalNotifications.Current.Cancel(-3);
                    }
                    catch { }
                });

                 // Each handler casts the sending cell's BindingContext to ConversaMobileModel and
                 // runs the command only when the cast succeeds and CanExecute allows it.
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


                MessagingCenter.Subscribe<ConversaCell>(this, "LimparConversa", send =>
                {
                    var contexto = (send.BindingContext as ConversaMobileModel);
                    if (contexto != null && this.GetPageModel().LimparConversaCommand.CanExecute(contexto))
                        this.GetPageModel().LimparConversaCommand.Execute(contexto);
                }, null);
            }
            catch (System.Exception ex)
            {
                ErrorHelper.TratarErro(this, "OnAppearing", ex, false);
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                // These four keys must match the ones subscribed in OnAppearing. A key added there
                // without a removal here would stay registered after the page is hidden.
                MessagingCenter.Unsubscribe<ConversaCell>(this, "Selected");
                MessagingCenter.Unsubscribe<ConversaCell>(this, "Menu");
                MessagingCenter.Unsubscribe<ConversaCell>(this, "Perfil");
                MessagingCenter.Unsubscribe<ConversaCell>(this, "LimparConversa");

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

            var da = this.GetPageModel();
            if (da == null) return;
            // Init runs on a background task without being awaited. Nothing starts until
            // GetPageModel yields a view model.
            Task.Factory.StartNew(da.Init);
        }

        void List_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                var item = e.SelectedItem as ConversaMobileModel;

                if (item != null && this.GetPageModel().AbrirCommand.CanExecute(item))
                    this.GetPageModel().AbrirCommand.Execute(item);

                // Resetting SelectedItem raises ItemSelected again with a null item, which the
                // null check skips. It also lets the same group be opened by a second tap.
                List.SelectedItem = null;
            }
            catch (System.Exception ex)
            {
                ErrorHelper.TratarErro(this, "ItemSelected", ex, false);
            }
        }
    }
}
