using Xamarin.Forms;
using DLToolkit.PageFactory;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.Views.ViewModels;

namespace Weldelia.Mobile.Views.Pages
{
    /// <summary>
    /// Page for opening a support ticket: a subject picked from the list and the first message.
    /// </summary>
    public partial class NovoAtendimentoViewPage : KeyboardResizingAwareContentPage, IBasePage<NovoAtendimentoViewModel>
    {
        public NovoAtendimentoViewPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true);
            NavigationPage.SetBackButtonTitle(this, string.Empty);
        }
    }
}
