/*
 * Code-behind for the page bound to AgendaTabConvidadosViewModel, which routes "Remover" messages
 * carrying a CompromissoUsuarioMobileModel and list taps to that view model's commands. The
 * subscription lasts from OnAppearing to OnDisappearing. After a "Compromisso" change, cells are
 * rebuilt with the Criador flag. The toolbar gets buttons only when Criador is true: an add
 * button, plus a confirm button when Novo is also true.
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
    public partial class AgendaTabConvidadosPage : ContentPage, IBasePage<AgendaTabConvidadosViewModel>
    {
        public AgendaTabConvidadosPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true);
            // An empty back-button title leaves pages pushed from here with a back arrow and no
            // text.
            NavigationPage.SetBackButtonTitle(this, string.Empty);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A null source accepts "Remover" from any sender; only this message is handled here.
            MessagingCenter.Subscribe<CompromissoUsuarioMobileModel>(this, "Remover", (item) =>
            {
                try
                {
                    var model = this.GetPageModel<AgendaTabConvidadosViewModel>();
                    // No page model means the message is ignored.
                    if (model == null)
                        return;

                    if (model.RemoverCommand.CanExecute(item))
                        this.GetPageModel<AgendaTabConvidadosViewModel>().RemoverCommand.Execute(item);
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

            MessagingCenter.Unsubscribe<CompromissoUsuarioMobileModel>(this, "Remover");
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The handler is attached on each binding-context change and acts only when the
            // "Compromisso" property changes.
            this.GetPageModel<AgendaTabConvidadosViewModel>().PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == "Compromisso")
                {
                    var item = (sender as AgendaTabConvidadosViewModel);
                    if (item == null)
                        return;

                    // UI changes are sent to the main thread because PropertyChanged may arrive
                    // from another thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.List.ItemTemplate = new DataTemplate(() => new CompromissoUsuarioCell(item.Criador));
                        this.ToolbarItems.Clear();
                        // For example, Criador true and Novo false gives only AdicionarPessoas;
                        // Criador false leaves the toolbar empty after the Clear above.
                        if (item.Criador)
                        {
                            this.ToolbarItems.Add(new ToolbarItem
                            {
                                Text = FormatHelper.GetString("AdicionarPessoas"),
                                Command = this.GetPageModel<AgendaTabConvidadosViewModel>().AdicionarCommand,
                                Icon = "plus"
                            });
                            if (item.Novo)
                            {
                                this.ToolbarItems.Add(new ToolbarItem
                                {
                                    Text = FormatHelper.GetString("Confirmar"),
                                    Command = this.GetPageModel<AgendaTabConvidadosViewModel>().ConfirmarCommand,
                                    Icon = "accept"
                                });
                            }
                        }

                    });
                }
            };
        }

        void List_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // The null event raised when the selection is cleared below stops here.
                if (e.SelectedItem == null)
                    return;

                var model = this.GetPageModel<AgendaTabConvidadosViewModel>();
                if (model == null)
                    return;

                // The selected item is passed to the command as it is, without a cast, so the
                // command's CanExecute decides whether it accepts it.
                if (model.SelecionarCommand.CanExecute(e.SelectedItem))
                    model.SelecionarCommand.Execute(e.SelectedItem);

                // Clearing the selection lets the same row be tapped again.
                List.SelectedItem = null;
            }
            catch (System.Exception ex)
            {
                ErrorHelper.TratarErro(this, "List_OnItemSelected", ex);
            }
        }
    }
}
