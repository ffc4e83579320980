/*
 * Page for a single appointment. On iOS it fixes the period text field and picker at 35 units
 * high. Each time the binding context changes, it listens for changes to the view model's
 * Compromisso. It then shows the refuse and remove buttons according to that appointment's status
 * and owner.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DLToolkit.PageFactory;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.Views.ViewModels;

namespace Weldelia.Mobile.Views.Pages
{
    public partial class AgendaConfigViewPage : Library.KeyboardResizingAwareContentPage, IBasePage<AgendaConfigViewModel>
    {
        public AgendaConfigViewPage ()
        {
            InitializeComponent ();

            NavigationPage.SetHasNavigationBar(this, true);
            NavigationPage.SetBackButtonTitle(this, string.Empty);

            if(Device.OS == TargetPlatform.iOS)
            {
                TxtPeriodo.HeightRequest = 35;
                CboPeriodo.HeightRequest = 35;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var page = this.GetPageModel();

            // A handler is added on every binding-context change; only Compromisso changes update
            // the buttons.
            page.PropertyChanged += delegate (object sender, System.ComponentModel.PropertyChangedEventArgs args) {
                if(args.PropertyName == "Compromisso")
                {
                    var item = sender as AgendaConfigViewModel;
                    ConfiguraBotoes(item?.Compromisso);
                }
            };
        }

        private void ConfiguraBotoes (CompromissoMobileModel item)
        {
            // A null appointment leaves the buttons as they are; this method only ever sets
            // IsVisible to true.
            if (item == null)
                return;

            // The buttons are changed on the main thread because they are UI controls.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => 
            {
                try
                {
                    // Refuse is offered only for pending appointments, and remove whenever the
                    // current session user owns the appointment (his own answer is Confirmado).
                    if (item.Status == Weldelia.Models.StatusConfirmacaoCompromisso.Pendente)
                    {
                        BtnRecusar.IsVisible = true;
                    }

                    // The owner is compared with the UserId of the session read through a new
                    // ConfiguracaoMobileService built on App.UnitOfWork.
                    if (item.UsuarioId == new ConfiguracaoMobileService(App.UnitOfWork).Sessao.UserId)
                    {
                        BtnRemover.IsVisible = true;
                    }
                }
                catch (Exception err)
                {
                    ErrorHelper.TratarErro(this, "ConfiguraMenu", err, false);
                }
            });
        }
    }
}
