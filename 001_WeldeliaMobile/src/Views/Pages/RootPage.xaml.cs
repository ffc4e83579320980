/*
 * Builds the app's drawer layout, with a MenuPage as master and, as detail, a navigation page from
 * the page factory whose root is the TabbedHomeViewModel page. The constructor wires the menu's
 * selection event to the private NavigateTo, which for page items logs out or pops, closes the
 * drawer and pushes the chosen page, and for other items runs their action. App.PageFactory and
 * App.Navigation are shared state: both are set here and reset by the public NavigateTo(Type),
 * which rebuilds the detail. Failures in each step go to ErrorHelper.TratarErro instead of
 * propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Xamarin.Forms;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.Views.Base;
using Weldelia.Mobile.Views.ViewModels;

namespace Weldelia.Mobile.Views.Pages
{
    using DLToolkit.PageFactory;

    using Weldelia.Mobile.Library;

    public partial class RootPage : MasterDetailPage
    {
        /// <summary>
        /// The drawer page; it stays null if the constructor fails before creating it.
        /// </summary>
        public MenuPage Menu { get; private set; }

        public RootPage()
        {
            try
            {
                DependencyService.Get<IStatusBar>().ShowStatusBar();
                BackgroundColor = FormatHelper.Style.Colors.StatusBarBackground;

                Menu = new MenuPage();
                // Refreshes the menu counters each time the drawer opens; closing it does nothing.
                IsPresentedChanged += (sender, args) =>
                {
                    if (IsPresented)
                    {
                        Menu.AtualizarContadores();
                    }
                };
                Menu.Menu.ItemSelected += (s, e) =>
                {
                    try
                    {
                        // Clearing SelectedItem below raises ItemSelected again with null, and
                        // this return stops that second event from navigating.
                        if (e.SelectedItem == null)
                        {
                            return;
                        }
                        // The as cast yields null for any other item type, and NavigateTo then
                        // throws on its first member access inside its own catch.
                        var itemSelecionado = e.SelectedItem as WeldeliaMenuItem;
                        NavigateTo(itemSelecionado);
                        // Resetting the selection lets the same entry be picked again later.
                        Menu.Menu.SelectedItem = null;
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.TratarErro(this, "ItemSelected", ex);
                    }
                };

                Master = Menu;

                // The factory must be stored in App.PageFactory before NavigateTo uses it to build
                // pages. Init returns the navigation page whose root belongs to
                // TabbedHomeViewModel.
                App.PageFactory = new XamarinFormsPageFactory();
                var PfPage = App.PageFactory.Init<TabbedHomeViewModel, PFNavigationPage>();
                PfPage.BarBackgroundColor = FormatHelper.Style.Colors.StatusBarBackground;
                PfPage.BarTextColor = FormatHelper.Style.Colors.StatusBarTexto;
                PfPage.Icon = "menu";

                Detail = PfPage;


                // Other code navigates through App.Navigation, so it is pointed at the detail
                // stack just created.
                App.Navigation = PfPage.Navigation;
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Load", ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        
        /// <summary>
        /// Because this is async void the caller cannot await it, so every error is caught here.
        /// Items whose TypeExec is Page navigate, and all others run Acao.
        /// </summary>
        private async void NavigateTo(WeldeliaMenuItem itemMenu)
        {
            try
            {
                if (itemMenu.TypeExec == TipoExeucaoWeldeliaMenuItem.Page)
                {
                    if (itemMenu.Target == typeof(Login))
                    {
                        // On the logout path a loading dialog covers the server call and is hidden
                        // in finally, whether Logout returns true, returns false or throws.
                        UserDialogs.Instance.ShowLoading(FormatHelper.GetString("RemovendoDadosPessoais"));

                        try
                        {
                            using (var servico = new UsuarioMobileService(App.UnitOfWork))
                            {
                                var retorno = await servico.Logout();

                                // Only a true result disconnects and leaves the session. On false
                                // the user stays where they were, with the drawer still open.
                                if (retorno)
                                {
                                    if (App.ConnectService != null)
                                    {
                                        App.ConnectService.Desconectar();
                                    }

                                    // Replacing MainPage with a new navigation page rooted in a
                                    // fresh Login drops the whole drawer layout and its stacks;
                                    // the swap is queued on the main thread.
                                    Device.BeginInvokeOnMainThread(
                                        () =>
                                        {
                                            try
                                            {
                                                var page = (Page)Activator.CreateInstance(itemMenu.Target);
                                                Application.Current.MainPage = new WeldeliaNavigationPage(page)
                                                {
                                                    BarBackgroundColor = FormatHelper.Style.Colors.StatusBarBackground,
                                                    BarTextColor = FormatHelper.Style.Colors.StatusBarTexto
                                                };
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorHelper.TratarErro(this, "NavigateTo", ex);
                                            }
                                        
                                        });
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorHelper.TratarErro(this, "NavigateTo", ex);
                        }
                        finally
                        {
                            UserDialogs.Instance.HideLoading();
                        }

                        return;
                    }

                    // Login returns above, so the checks below never run for the logout target.
                    if (itemMenu.Target == typeof(TabbedHome))
                    {
                        // This branch and each one below follow the same order: pop one page off
                        // the detail stack when Detail is not a TabbedHome, close the drawer, push
                        // the target, then mark it in the menu. The home target stops after the
                        // pop and close.
                        if (Detail.GetType() != typeof(TabbedHome))
                        {
                            await Detail.Navigation.PopAsync();
                        }
                        this.IsPresented = false;

                        return;
                    }

                    if (itemMenu.Target == typeof(AtendimentoViewModel))
                    {
                        if (Detail.GetType() != typeof(TabbedHome))
                        {
                            await Detail.Navigation.PopAsync();
                        }
                        IsPresented = false;

                        // Only this target gets Init sent to its page model and is pushed with
                        // PushPage(true); the others use PushPage with no argument.
                        App.PageFactory.GetPageAsNewInstance<AtendimentoViewModel>()
                            .SendActionToPageModel(v=> v.Init()).PushPage(true);

                        // Highlights the matching menu entry so the menu reflects the pushed page.
                        this.Menu.SelectItem(itemMenu.Target);

                        return;
                    }
                    if (itemMenu.Target == typeof(ConversaUsuarioViewModel))
                    {
                        if (Detail.GetType() != typeof(TabbedHome))
                        {
                            await Detail.Navigation.PopAsync();
                        }

                        IsPresented = false;

                        App.PageFactory.GetPageAsNewInstance<ConversaUsuarioViewModel>().PushPage();

                        this.Menu.SelectItem(itemMenu.Target);

                        return;
                    }

                    if (itemMenu.Target == typeof(AgendaListViewModel))
                    {
                        if (Detail.GetType() != typeof(TabbedHome))
                        {
                            await Detail.Navigation.PopAsync();
                        }
                        IsPresented = false;

                        App.PageFactory.GetPageAsNewInstance<AgendaListViewModel>().PushPage();

                        this.Menu.SelectItem(itemMenu.Target);

                        return;
                    }
                    
                    if (itemMenu.Target == typeof(ConversaGrupoViewModel))
                    {
                        if (Detail.GetType() != typeof(TabbedHome))
                        {
                            await Detail.Navigation.PopAsync();
                        }
                        this.IsPresented = false;
                        
                        App.PageFactory.GetPageAsNewInstance<ConversaGrupoViewModel>().PushPage();

                        this.Menu.SelectItem(itemMenu.Target);

                        return;
                    }

                    if (itemMenu.Target == typeof(PublicacaoViewModel))
                    {
                        if (Detail.GetType() != typeof(TabbedHome))
                        {
                            await Detail.Navigation.PopAsync();
                        }
                        this.IsPresented = false;

                        App.PageFactory.GetPageAsNewInstance<PublicacaoViewModel>().PushPage();

                        this.Menu.SelectItem(itemMenu.Target);

                        return;
                    }

                    // Fallback for any other type: Target must be a Page with a parameterless
                    // constructor. Creating it before the pop means a type that cannot be built
                    // leaves the stack untouched.
                    var displayPage = (Page)Activator.CreateInstance(itemMenu.Target);
                    if (Detail.GetType() != typeof(TabbedHome))
                    {
                        await Detail.Navigation.PopAsync();
                    }

                    this.IsPresented = false;

                    // Pushed directly on the detail's navigation stack rather than through the
                    // page factory.
                    await Detail.Navigation.PushAsync(displayPage);

                    this.Menu.SelectItem(itemMenu.Target);
                }
                else
                {
                    // Runs the item's delegate directly, leaving menu selection and drawer state
                    // as they are.
                    itemMenu.Acao();
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "NavigateTo", ex);
            }
        }

        /// <summary>
        /// Resets the detail to a new home navigation page and marks the menu entry whose Target
        /// equals type. The page instance is created first, so a type that cannot be built as a
        /// Page ends in the catch before the menu or the detail changes.
        /// </summary>
        public async void NavigateTo(Type type)
        {
            try
            {
                Page displayPage = (Page)Activator.CreateInstance(type);

                var menu = Master as MenuPage;
                if (menu != null && menu.ItemSelected != null)
                {
                    // Unmarks the previous entry before looking for a match; when no entry
                    // matches, none stays selected.
                    menu.ItemSelected.SetSelected(false);

                    // Assumes ItemsSource is a List of WeldeliaMenuItem; any other source makes the
                    // cast null and the call throws into the catch.
                    WeldeliaMenuItem item = (menu.Menu.ItemsSource as List<WeldeliaMenuItem>).FirstOrDefault(p => p.Target == type);
                    if (item != null)
                    {
                        menu.ItemSelected = item;
                        item.SetSelected(true);
                    }

                }

                // Same setup as the constructor: a new factory and home detail replace the current
                // ones, discarding whatever was pushed on the old detail stack, and App.Navigation
                // is repointed.
                App.PageFactory = new XamarinFormsPageFactory();
                var PfPage = App.PageFactory.Init<TabbedHomeViewModel, PFNavigationPage>();
                PfPage.BarBackgroundColor = FormatHelper.Style.Colors.StatusBarBackground;
                PfPage.BarTextColor = FormatHelper.Style.Colors.StatusBarTexto;
                PfPage.Icon = "menu";

                Detail = PfPage;
                App.Navigation = PfPage.Navigation;

                this.IsPresented = false;
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "NavigateTo", ex);
            }
        }
    }
}
