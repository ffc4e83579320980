/*
 * Sets up process-wide state and chooses the first page when the application object is built.
 * Services and device values live in static members: the static constructor resolves three
 * services from DependencyService, and the instance constructor stores the unit of work,
 * connection service, version and screen size it is given. Without a stored "objeto" setting the
 * app opens on LoadingPage. With one, it opens RootPage and routes a push notification by Tipo and
 * Modulo through the static PageFactory or Navigation, which this class never assigns and so must
 * already be set. Any exception raised while routing replaces the main page with one showing the
 * exception message.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Weldelia.Mobile.Views;
using Weldelia.Mobile.Views.Pages;
using Weldelia.Mobile.Views.ViewModels;
using XLabs.Ioc;
using XLabs.Platform;
using XLabs.Platform.Mvvm;
using XLabs.Platform.Services;
using Plugin.Settings;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.DependencyServices;
using Acr.UserDialogs;
using Weldelia.Mobile.MobileServices;
using Weldelia.Models.Base;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices.Base;
using Weldelia.Models.Notificacao;
using Weldelia.Models;
using DLToolkit.PageFactory;

namespace Weldelia.Mobile
{
    public class App : Application
    {
        /// <summary>
        /// Holds the unit of work that every service built here and in the view models
        /// (MensagemMobileService, AgendaMobileService) receives. The instance constructor assigns
        /// it.
        /// </summary>
        internal static IUnitOfWork UnitOfWork;
        public static IFacebookService FacebookService;
        public static ISMSService SmsService;
        internal static IConnectService ConnectService;
        public static IWeldeliaService WeldeliaService;

        /// <summary>
        /// Runs once, before App is first used. ConnectService stays null until an instance
        /// constructor assigns the value it is given.
        /// </summary>
        static App()
        {
            FacebookService = DependencyService.Get<IFacebookService>();
            SmsService = DependencyService.Get<ISMSService>();
            WeldeliaService = DependencyService.Get<IWeldeliaService>();
            ConnectService = null;
        }
        /// <summary>
        /// Points at the most recently constructed App.
        /// </summary>
        public static App Instance
        {
            get;
            private set;
        }

        public static int ScreenWidth { get; set; }
        public static String DeviceToken { get; set; }
        /// <summary>
        /// Holds a PlataformaMensagem value cast to int, set by the constructor for the platform it
        /// runs on.
        /// </summary>
        public static int DeviceOS { get; set; }
        public static int ScreenHeight { get; set; }
        public static string Namespace { get;  set; }
        public static Type TelaAutal { get; set; }
        public static DateTime? DataUltimaLocalizacao { get; set; }
        public static INavigation Navigation { get; set; }
        public static string Version { get; set; }
        public static XamarinFormsPageFactory PageFactory
        {
            get;
            set;
        }
        /// <summary>
        /// True when something sits above the root page: a pushed detail page, a modal or the
        /// open master menu. Any non-master main page also counts as true.
        /// </summary>
        public bool DoBack
        {
            get
            {
                // Any main page that is not a MasterDetailPage, such as LoadingPage or the error
                // page, reaches the final branch and yields true.
                var master = Current.MainPage as MasterDetailPage;
                if (master != null)
                {
                    if (master.Detail.Navigation.NavigationStack.Count > 1 || master.Navigation.ModalStack.Count > 0 || master.IsPresented)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// The statics are assigned before the try block, so they stay set even when notification
        /// routing fails and the error page is shown.
        /// </summary>
        public App(IUnitOfWork unitOfWork, string appnamespace, IConnectService con, string version, int screenWidth, int screenHeight)
        {
            var log = DependencyService.Get<ILogService>();
            App.Instance = this;
            log.Debug("WELDELIA - App", "Init");
            App.UnitOfWork = unitOfWork;
            App.Namespace = appnamespace;
            App.ConnectService = con;
            App.Version = version;
            App.ScreenWidth = screenWidth;
            App.ScreenHeight = screenHeight;
            try
            {
                log.Debug("WELDELIA - App", "OnCreate Step 1");
                // Only the action for the current platform runs. On any other platform DeviceOS
                // keeps its previous value, which is 0 if it was never set.
                Device.OnPlatform(
                    iOS: () => { DeviceOS = (int)PlataformaMensagem.Ios; },
                    Android: () => { DeviceOS = (int)PlataformaMensagem.Android; },
                    WinPhone: () => { DeviceOS = (int)PlataformaMensagem.Mobile; }
                    );

                // A stored "objeto" setting is a serialized WeldeliaNotificacaoModel from a push
                // notification. When it is absent or empty, the app starts on the loading page and
                // no routing happens.
                var b = CrossSettings.Current.GetValueOrDefault("objeto", (string)null);

                if (String.IsNullOrEmpty(b))
                {
                    log.Debug("WELDELIA - App", "loading");
                    MainPage = new LoadingPage();
                }
                else
                {
                    log.Debug("WELDELIA - App", "objeto setado step 1");
                    // Malformed JSON throws here and is handled by the catch below, which shows
                    // the error page.
                    WeldeliaNotificacaoModel push = Newtonsoft.Json.JsonConvert.DeserializeObject<WeldeliaNotificacaoModel>(b);
                    MainPage = new RootPage();
                    log.Debug("WELDELIA - App", "objeto setado step 2");
                    // An Aplicativo notification only opens the app on RootPage, with no further
                    // navigation and no step 3 log.
                    if (push.Tipo == TipoNotificacao.Aplicativo)
                        return;
                    if (push.Tipo == TipoNotificacao.OpenURL)
                    {
                        // Objeto is read as a URI here. A string that is not a valid URI throws,
                        // and the catch block then shows the error page.
                        Device.OpenUri(new Uri(push.Objeto));
                        return;
                    }

                    // A Modulo not listed below leaves the app on RootPage with no navigation.
                    switch (push.Modulo)
                    {
                        case ModuloSistema.Chat:
                        case ModuloSistema.Grupo:
                            // A conversation not stored on the phone opens the list, as a tap with the app running does.
                            MensagemMobileModel toke = String.IsNullOrEmpty(push.Objeto) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<MensagemMobileModel>(push.Objeto);
                            // Looks up the stored conversation by its type and id. toke is null
                            // when Objeto is empty, which skips the lookup.
                            var conversaPush = toke == null ? null : new MensagemMobileService(UnitOfWork).ObterConversa(toke.TipoConversa, toke.ConversaId);
                            if (conversaPush == null)
                            {
                                if (push.Modulo == ModuloSistema.Chat)
                                {
                                    App.PageFactory.GetPageAsNewInstance<ConversaUsuarioViewModel>(false).PushPage<ConversaUsuarioViewModel>(true);
                                }
                                else
                                {
                                    App.PageFactory.GetPageAsNewInstance<ConversaGrupoViewModel>(false).PushPage<ConversaGrupoViewModel>(true);
                                }
                            }
                            else
                            {
                                // The found conversation opens modally, and Init runs on the page
                                // model after the push.
                                App.PageFactory.GetPageAsNewInstance<ConversaPageViewModel>(false).PushModalPage<ConversaPageViewModel>(true).SendActionToPageModel<ConversaPageViewModel>(v => v.Init(conversaPush));
                            }
                            break;
                        case ModuloSistema.Atendimento:
                            if (string.IsNullOrEmpty(push.Objeto))
                            {
                                // With no payload the atendimento list opens, and Init is sent
                                // before the push, unlike the modal chat case above.
                                App.PageFactory.GetPageAsNewInstance<AtendimentoViewModel>(false).SendActionToPageModel<AtendimentoViewModel>(v => v.Init()).PushPage<AtendimentoViewModel>(true);
                            }
                            else
                            {
                                AtendimentoMobileModel teste = Newtonsoft.Json.JsonConvert.DeserializeObject<AtendimentoMobileModel>(push.Objeto);
                                // Reading Result makes the constructor wait for the stored
                                // atendimento conversation. That conversation is then passed to
                                // Init together with the notification's Id.
                                var conversa = new MensagemMobileService(UnitOfWork).ObterAtendimento().Result;
                                App.PageFactory.GetPageAsNewInstance<ConversaPageViewModel>(false).SendActionToPageModel<ConversaPageViewModel>(v => v.Init(conversa, teste.Id)).PushModalPage<ConversaPageViewModel>(true);
                            }
                            break;
                        case ModuloSistema.Agenda:
                            if (string.IsNullOrEmpty(push.Objeto))
                            {
                                App.PageFactory.GetPageAsNewInstance<AgendaListViewModel>(false).PushPage<AgendaListViewModel>(true);
                            }
                            else
                            {
                                // Objeto is deserialized as a compromisso, and the tabbed agenda
                                // receives it through Init before the push.
                                CompromissoMobileModel comp = Newtonsoft.Json.JsonConvert.DeserializeObject<CompromissoMobileModel>(push.Objeto);
                                App.PageFactory.GetPageAsNewInstance<AgendaTabbedViewModel>(false).SendActionToPageModel<AgendaTabbedViewModel>(v => v.Init(comp)).PushPage<AgendaTabbedViewModel>(true);
                            }
                            break;
                        case ModuloSistema.Publicacao:
                            if (string.IsNullOrEmpty(push.Objeto))
                            {
                                App.PageFactory.GetPageAsNewInstance<PublicacaoViewModel>(false).PushPage<PublicacaoViewModel>(true);
                            }
                            else
                            {
                                PublicacaoMobileModel comp = Newtonsoft.Json.JsonConvert.DeserializeObject<PublicacaoMobileModel>(push.Objeto);
                                // Publicacao bypasses PageFactory: the page is built directly, its
                                // PageItem Codigo is the publication Id as a string, and it is
                                // pushed on the static Navigation without awaiting.
                                var p = new PublicacaoViewPage { BindingContext = new Weldelia.Mobile.Views.Base.PageItem { Codigo = comp.Id.ToString() } };
                                Navigation.PushAsync(p);
                            }
                            break;
                    }

                    log.Debug("WELDELIA - App", "objeto setado step 3");
                }
            }
            catch (Exception ex)
            {
                // The replacement page shows only ex.Message, centred vertically and horizontally.
                ContentPage mainPage = new ContentPage();
                mainPage.Content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Children =
                    {
                        new Label {
                            HorizontalTextAlignment = TextAlignment.Center,
                            Text = ex.Message
                        },
                    }
                };
                MainPage = mainPage;
            }
        }

        /// <summary>
        /// Resolves the XLabs forms app from the IoC container and attaches an empty handler to
        /// each lifecycle event. When the resolver yields null, nothing is attached.
        /// </summary>
        public static void Init()
        {
            var app = Resolver.Resolve<IXFormsApp>();
            if (app == null) return;

            app.Closing += delegate { };
            app.Error += delegate { };
            app.Initialize += delegate { };
            app.Resumed += delegate { };
            app.Rotation += delegate { };
            app.Startup += delegate { };
            app.Suspended += delegate { };
        }
        /// <summary>
        /// The lifecycle overrides are empty, so all startup routing happens in the constructor.
        /// </summary>
        protected override void OnStart()
        {

        }

        protected override void OnSleep()
        {

        }

        protected override void OnResume()
        {

        }

    }
}
