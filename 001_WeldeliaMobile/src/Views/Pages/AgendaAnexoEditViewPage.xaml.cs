using DLToolkit.PageFactory;
using Xamarin.Forms;
using Weldelia.Mobile.Views.ViewModels;

namespace Weldelia.Mobile.Views.Pages
{
    /// <summary>
    /// Pagina do nome de um anexo do compromisso, ligada ao AgendaAnexoEditViewModel.
    /// </summary>
    public partial class AgendaAnexoEditViewPage : Library.KeyboardResizingAwareContentPage, IBasePage<AgendaAnexoEditViewModel>
    {
        public AgendaAnexoEditViewPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, true);
            NavigationPage.SetBackButtonTitle(this, string.Empty);
        }
    }
}
