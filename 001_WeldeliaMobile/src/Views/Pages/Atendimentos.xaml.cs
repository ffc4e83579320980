/*
 * Code-behind for the page bound to AtendimentoViewModel. On appearing it cancels the local
 * notification with id 0 and subscribes to "Cancelar" messages sent by AtendimentoCell. Each
 * message runs CancelarCommand on the model bound to that cell. Row taps run AbrirCommand, and the
 * hardware back button runs VoltarCommand before the default back handling. On disappearing it
 * unsubscribes and requests a garbage collection.
 */
using System;
using DLToolkit.PageFactory;
using Plugin.LocalNotifications;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.Views.ViewContent;
using Weldelia.Mobile.Views.ViewModels;

namespace Weldelia.Mobile.Views.Pages
{
    public partial class Atendimentos : ContentPage, IBasePage<AtendimentoViewModel>
    {
        public Atendimentos()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true);
            NavigationPage.SetBackButtonTitle(this, string.Empty);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Any exception while scheduling the cancel or subscribing is swallowed, so the page
            // still appears.
            try
            {
                // The cancel call runs on the main thread, and its own errors are ignored so that
                // a failure doesn't affect the subscription below.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        CrossLocalNotifications.Current.Cancel(0);
                    }
                    catch
                    {
                    }
                });

                MessagingCenter.Subscribe<AtendimentoCell>(this,
                    "Cancelar",
                    (send) =>
                    {
                        // The cell sends itself, so the model comes from its BindingContext; a
                        // cell without an AtendimentoMobileModel context is ignored.
                        var item = send.BindingContext as AtendimentoMobileModel;
                        if ((item != null) && (this.GetPageModel<AtendimentoViewModel>().CancelarCommand.CanExecute(item)))
                            this.GetPageModel<AtendimentoViewModel>().CancelarCommand.Execute(item);
                    }, null);
            }
            catch (Exception)
            {
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                MessagingCenter.Unsubscribe<AtendimentoCell>(this, "Cancelar");
                // Optimized mode lets the runtime decide whether a full collection is worthwhile,
                // so this may not collect at all.
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Optimized);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "OnDisappearing", ex);
            }
            // The base call runs after cleanup, and still runs when cleanup fails because that
            // exception is caught and reported above.
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // VoltarCommand gets true as its parameter.
            if (this.GetPageModel<AtendimentoViewModel>().VoltarCommand.CanExecute(true))
                this.GetPageModel<AtendimentoViewModel>().VoltarCommand.Execute(true);

            // The base result still decides whether the default back navigation happens.
            return base.OnBackButtonPressed();
        }

        void List_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // A null or non-AtendimentoMobileModel selection skips the command, so the null
                // event raised by clearing the selection below fails this check and does nothing
                // more.
                var item = e.SelectedItem as AtendimentoMobileModel;
                if ((item != null) && (this.GetPageModel<AtendimentoViewModel>().AbrirCommand.CanExecute(item)))
                    this.GetPageModel<AtendimentoViewModel>().AbrirCommand.Execute(item);

                List.SelectedItem = null;
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "ItemSelected", ex);
            }
        }
    }
}
