/*
 * Code-behind for the page bound to AgendaTabAnexoViewModel, which turns cell messages and list
 * taps into calls on that view model's commands. While the page is on screen it listens for
 * CompromissoAnexoMobileModel messages "Editar" and "Remover" and runs the matching command when
 * CanExecute allows it. OnDisappearing removes those subscriptions. When the view model raises a
 * "Compromisso" change, the list's cell template and toolbar are rebuilt from its Criador and
 * UserId values.
 */
using DLToolkit.PageFactory;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.Views.ViewContent;
using Weldelia.Mobile.Views.ViewModels;

namespace Weldelia.Mobile.Views.Pages
{
    public partial class AgendaTabAnexoPage : ContentPage, IBasePage<AgendaTabAnexoViewModel>
    {
        /// <summary>
        /// Shows the navigation bar and sets an empty back-button title, so a page pushed on top of
        /// this one shows a back arrow with no text.
        /// </summary>
        public AgendaTabAnexoPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true);
            NavigationPage.SetBackButtonTitle(this, string.Empty);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The null source argument accepts messages from any sender; pairing this with the
            // Unsubscribe calls in OnDisappearing limits handling to the time the page is visible.
            MessagingCenter.Subscribe<CompromissoAnexoMobileModel>(this, "Editar", (item) =>
            {
                try
                {
                    var model = this.GetPageModel<AgendaTabAnexoViewModel>();
                    // If no page model is found, the message is dropped instead of failing.
                    if (model == null)
                        return;

                    if (model.EditarCommand.CanExecute(item))
                        this.GetPageModel<AgendaTabAnexoViewModel>().EditarCommand.Execute(item);
                }
                catch (System.Exception ex)
                {
                    // Exceptions are passed to ErrorHelper with the handler name so they don't
                    // escape the MessagingCenter callback.
                    ErrorHelper.TratarErro(this, "Editar", ex);
                }
            }, null);

            MessagingCenter.Subscribe<CompromissoAnexoMobileModel>(this, "Remover", (item) =>
            {
                try
                {
                    var model = this.GetPageModel<AgendaTabAnexoViewModel>();
                    if (model == null)
                        return;


                    if (model.RemoverCommand.CanExecute(item))
                        this.GetPageModel<AgendaTabAnexoViewModel>().RemoverCommand.Execute(item);
                }
                catch (System.Exception ex)
                {
                    ErrorHelper.TratarErro(this, "Remover", ex);
                }
            }, null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The message keys must match those used in OnAppearing, or a hidden page would keep
            // running commands for cell messages.
            MessagingCenter.Unsubscribe<CompromissoAnexoMobileModel>(this, "Editar");
            MessagingCenter.Unsubscribe<CompromissoAnexoMobileModel>(this, "Remover");
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The cell template and toolbar depend on Criador and UserId, so they are only rebuilt
            // once the view model reports a "Compromisso" change.
            this.GetPageModel<AgendaTabAnexoViewModel>().PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == "Compromisso")
                {
                    var item = (sender as AgendaTabAnexoViewModel);
                    if (item == null)
                        return;

                    // The property change may be raised off the UI thread, so the list and toolbar
                    // are changed on the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The template is a factory, so each new cell is built with the Criador
                        // and UserId values current when that cell is created.
                        this.List.ItemTemplate = new DataTemplate(() => new CompromissoAnexoCell(item.Criador, item.UserId));
                        // Clearing first keeps a single add button even when Compromisso changes
                        // several times.
                        this.ToolbarItems.Clear();
                        this.ToolbarItems.Add(new ToolbarItem
                        {
                            Text = FormatHelper.GetString("AdicionarAnexo"),
                            Command = this.GetPageModel<AgendaTabAnexoViewModel>().AdicionarCommand,
                            Icon = "plus"
                        });
                    });
                }
            };
        }

        void List_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Setting SelectedItem to null at the end raises this event again with a null
                // item; this return ends that second call.
                if (e.SelectedItem == null)
                    return;

                var model = this.GetPageModel<AgendaTabAnexoViewModel>();
                if (model == null)
                    return;

                if (model.SelecionarCommand.CanExecute(e.SelectedItem as CompromissoAnexoMobileModel))
                    model.SelecionarCommand.Execute(e.SelectedItem as CompromissoAnexoMobileModel);

                // Clearing the selection lets the same row be tapped again and still raise the
                // event.
                List.SelectedItem = null;
            }
            catch (System.Exception ex)
            {
                ErrorHelper.TratarErro(this, "List_OnItemSelected", ex);
            }
        }
    }
}
