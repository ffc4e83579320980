/*
 * Lists publications bound to a PublicacaoViewModel and asks the page model to load more through
 * HistoricoCommand whenever the last item scrolls into view. The _carregando flag links the
 * lifecycle handlers to that paging. Leaving the page sets it, and the next last-item appearance
 * then only clears it instead of loading. Coming back to a page whose list is already bound clears
 * it after a one-second wait. Each binding-context change runs the page model's Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.LocalNotifications;
using Xamarin.Forms;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.Views.Base;

namespace Weldelia.Mobile.Views.Pages
{
    using DLToolkit.PageFactory;

    using Weldelia.Mobile.Views.ViewModels;

    public partial class Publicacoes : ContentPage, IBasePage<PublicacaoViewModel>
    {
        /// <summary>
        /// Suppresses one paging request; it starts false, so paging works on first display.
        /// </summary>
        private bool _carregando;
        public Publicacoes()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true);
            NavigationPage.SetBackButtonTitle(this, string.Empty);
        }

        protected override async void OnAppearing()
        {
            try
            {
                // Cancelling the local notification with id -4 is queued on the main thread, and
                // any failure from the plugin is swallowed so it cannot stop the page from
                // appearing.
                Device.BeginInvokeOnMainThread(
                    () =>
                        {
                            try
                            {
                                CrossLocalNotifications.Current.Cancel(-4);
                            }
                            catch
                            {
                                // ignored
                            }
                        });

                base.OnAppearing();

                if (List.ItemsSource != null)
                {
                    // Runs only when items are already bound; after one second the suppression is
                    // lifted even if no last-item event consumed it.
                    await Task.Delay(1000);
                    _carregando = false;
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, nameof(OnAppearing), ex);
            }
        }

        protected override void OnDisappearing()
        {
            _carregando = true;
            base.OnDisappearing();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Without a page model nothing is initialised.
            this.GetPageModel()?.Init();
        }

        private void ListaPubli_OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            try
            {
                var pageModel = this.GetPageModel();

                if (pageModel == null)
                {
                    return;
                }
                var fonte = pageModel.Items;
                // Compares by reference against the last element of the page model's Items;
                // earlier rows never trigger paging.
                if (e.Item != null && e.Item == fonte[fonte.Count() - 1])
                {
                    if (_carregando)
                    {
                        _carregando = false;
                        return;
                    }
                    // Executes only when CanExecute allows it, so a load the command currently
                    // refuses is not started.
                    if (pageModel.HistoricoCommand.CanExecute(true))
                    {
                        pageModel.HistoricoCommand.Execute(true);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, nameof(ListaPubli_OnItemAppearing), ex);
            }
        }

        private void ListaPubli_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clears the selection right after each tap, so no row stays highlighted.
            List.SelectedItem = null;
        }
    }
}
