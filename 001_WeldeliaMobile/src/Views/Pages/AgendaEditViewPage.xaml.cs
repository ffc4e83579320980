using DLToolkit.PageFactory;
using Xamarin.Forms;
using Weldelia.Mobile.Views.ViewModels;

namespace Weldelia.Mobile.Views.Pages
{
    /// <summary>
    /// Pagina de inclusao e edicao do compromisso: tudo e ligado ao AgendaEditViewModel, que
    /// carrega o compromisso e suas categorias no Init e valida ao salvar.
    /// </summary>
    public partial class AgendaEditViewPage : Library.KeyboardResizingAwareContentPage, IBasePage<AgendaEditViewModel>
    {
        public AgendaEditViewPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, true);
            NavigationPage.SetBackButtonTitle(this, string.Empty);
        }
    }
}
