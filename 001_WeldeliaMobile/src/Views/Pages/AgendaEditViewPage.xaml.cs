using DLToolkit.PageFactory;
using Xamarin.Forms;
using Weldelia.Mobile.Views.ViewModels;

namespace Weldelia.Mobile.Views.Pages
{
    /// <summary>
    /// Pagina de inclusao e edicao do compromisso: everything is bound to AgendaEditViewModel,
    /// which loads the appointment and its categories in Init and validates on save.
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
