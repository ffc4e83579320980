/*
 * Agenda tab container bound to an AgendaTabbedViewModel. The constructor turns on the navigation
 * bar with an empty back-button title and colors the tab bar per platform. Each tab switch copies
 * the selected tab's title into the container's title.
 */
using DLToolkit.PageFactory;
using Xamarin.Forms;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.Views.ViewModels;

namespace Weldelia.Mobile.Views.Pages
{
    /// <summary>
    /// Pagina de Agendas
    /// </summary>
    public partial class AgendaTabbedPage : WeldeliaTabbedPage, IBasePage<AgendaTabbedViewModel>
    {
        /// <summary>
        /// Construtor da pagina
        /// </summary>
        public AgendaTabbedPage()
        {
            InitializeComponent();

            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, true);
            NavigationPage.SetBackButtonTitle(this, string.Empty);

            // iOS takes the bar background and tint from the style palette on a white page, while
            // Android puts the icon color on the bar text with a white tint; other platforms keep
            // the defaults.
            Device.OnPlatform(
                iOS: () =>
                {
                    this.BarBackgroundColor = FormatHelper.Style.Colors.TabBarBackground;
                    TintColor = FormatHelper.Style.Colors.TabBarIcone;
                    this.BackgroundColor = Color.White;
                },
                Android: () =>
                {
                    this.BarTextColor = FormatHelper.Style.Colors.TabBarIcone;
                    TintColor = Color.White;
                    this.BarBackgroundColor = FormatHelper.Style.Colors.TabBarBackground;
                },
                WinPhone: null,
                Default: null
            );
        }

        /// <summary>
        /// Quando muda a pagina corrente
        /// </summary>
        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            // Keeps the navigation bar showing the active tab's name.
            Title = CurrentPage.Title;
        }
    }
}
