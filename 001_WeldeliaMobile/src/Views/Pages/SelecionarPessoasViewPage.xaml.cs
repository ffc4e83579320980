/*
 * Code-behind for a people-selection page that starts its view model's Init in the background once
 * a view model is bound, and passes list taps to the view model's SelecionarCommand.
 */
using System.Threading.Tasks;
using DLToolkit.PageFactory;
using Xamarin.Forms;
using Weldelia.Mobile.Views.ViewModels;
using XLabs.Ioc;

namespace Weldelia.Mobile.Views.Pages
{
    public partial class SelecionarPessoasViewPage : ContentPage, IBasePage<SelecionarPessoasViewModel>
    {
        public SelecionarPessoasViewPage ()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var viewModel = this.GetPageModel();
            if (viewModel != null)
            {
                // Init runs on a background task so the page shows without waiting for it, and it
                // starts again on each later binding change that finds a view model.
                Task.Factory.StartNew(viewModel.Init);
            }
        }

        private void List_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var viewModel = this.GetPageModel();

            if (viewModel == null)
                return;

            // The tapped item is the command parameter, and a tap that CanExecute refuses is
            // ignored.
            if (viewModel.SelecionarCommand.CanExecute(e.SelectedItem))
                viewModel.SelecionarCommand.Execute(e.SelectedItem);
        }
    }
}
