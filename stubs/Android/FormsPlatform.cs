// Stand-in for the Android half of Xamarin.Forms: what Forms.Init installs on the phone (one UI
// thread, the platform services, the system resources, the registered renderers and dependency
// services, the Forms dialogs) and the screen: the pages shown, their Appearing and Disappearing,
// the exported renderer of each element shown, and the elements a user sees, in order.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using StandIn;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>The phone's UI thread: posted work runs on it one item at a time, in order.</summary>
    public sealed class MainThread : SynchronizationContext
    {
        private readonly BlockingCollection<Action> _fila = new BlockingCollection<Action>();
        private readonly Thread _thread;
        private int _ocupado;

        private MainThread()
        {
            _thread = new Thread(Executar) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public static MainThread Current { get; } = new MainThread();

        public bool IsCurrent => Thread.CurrentThread == _thread;

        /// <summary>No work is queued or running.</summary>
        public bool Idle => _fila.Count == 0 && _ocupado == 0;

        private void Executar()
        {
            SetSynchronizationContext(this);
            foreach (var acao in _fila.GetConsumingEnumerable())
            {
                Interlocked.Exchange(ref _ocupado, 1);
                try
                {
                    acao();
                }
                catch (Exception e)
                {
                    if (!global::Android.App.AndroidHost.RaiseUnhandledException(e))
                        Phone.Record("crash: " + e);
                }
                finally
                {
                    Interlocked.Exchange(ref _ocupado, _fila.Count == 0 ? 0 : 1);
                }
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Exchange(ref _ocupado, 1);
            _fila.Add(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
                d(state);
            else
                Run(() => d(state)).Wait();
        }

        /// <summary>Runs the action on the UI thread; the task ends when it has run.</summary>
        public Task Run(Action action)
        {
            var feito = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(_ =>
            {
                try
                {
                    action();
                    feito.SetResult(true);
                }
                catch (Exception e)
                {
                    feito.SetException(e);
                }
            }, null);
            return feito.Task;
        }
    }

    internal class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(720, 1280);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 2;
    }

    internal class PhoneTicker : Ticker
    {
        private Timer _timer;

        protected override void EnableTimer()
        {
            _timer = new Timer(_ => MainThread.Current.Post(s => SendSignals(), null), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    internal class PhoneSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }

    internal class PhonePlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !MainThread.Current.IsCurrent;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            MainThread.Current.Post(_ => action(), null);
        }

        public Ticker CreateTicker()
        {
            return new PhoneTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return Convert.ToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Medium:
                    return 16;
                case NamedSize.Large:
                    return 20;
                case NamedSize.Title:
                case NamedSize.Header:
                    return 24;
                default:
                    return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new PhoneStorage();
        }

        /// <summary>Forms' own files (the image cache), in a folder of the app's storage.</summary>
        private sealed class PhoneStorage : IIsolatedStorageFile
        {
            private static string Caminho(string path) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "forms", path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Caminho(path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Caminho(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Caminho(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Caminho(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Caminho(path), mode, access, share));
        }

        public void OpenUriAction(Uri uri)
        {
            Phone.Record("browser: " + uri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => MainThread.Current.Post(s =>
            {
                if (!callback())
                    timer.Dispose();
            }, null), null, interval, interval);
        }

        public void QuitApplication()
        {
            Phone.Record("quit");
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(100, 40));
        }
    }

    /// <summary>What the phone shows: the pages on screen and the elements a user sees on them.</summary>
    public static class PhoneScreen
    {
        private static readonly ConditionalWeakTable<object, object> Renderers = new ConditionalWeakTable<object, object>();
        private static readonly ConditionalWeakTable<ListView, Rolagem> Rolagens = new ConditionalWeakTable<ListView, Rolagem>();
        private static List<Page> _visiveis = new List<Page>();
        private static bool _instalado;

        /// <summary>Subscribes to the Forms dialogs; MessagingCenter keeps subscribers only weakly.</summary>
        private static readonly object Dialogos = new object();

        internal static void Install()
        {
            if (_instalado)
                return;
            _instalado = true;
            Device.PlatformServices = new PhonePlatformServices();
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, PhoneSystemResources>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportCellAttribute) });

            var chave = Dialogos;
            MessagingCenter.Subscribe<Page, AlertArguments>(chave, Page.AlertSignalName, (page, args) =>
                Phone.Show(args.Title, args.Message, args.Accept, args.Cancel).Answer.ContinueWith(t => args.SetResult(t.Result == args.Accept)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(chave, Page.ActionSheetSignalName, (page, args) =>
                Phone.Show(args.Title, null, args.Buttons.Concat(new[] { args.Destruction, args.Cancel }).ToArray()).Answer.ContinueWith(t => args.SetResult(t.Result)));
            MessagingCenter.Subscribe<Page, PromptArguments>(chave, Page.PromptSignalName, (page, args) =>
            {
                var dialog = Phone.Show(args.Title, args.Message, args.Accept, args.Cancel);
                dialog.Input = true;
                dialog.Answer.ContinueWith(t => args.SetResult(t.Result == args.Cancel ? null : t.Result));
            });
            MessagingCenter.Subscribe<Page, bool>(chave, Page.BusySetSignalName, (page, busy) => Phone.Loading = busy ? string.Empty : null);
        }

        /// <summary>The pages shown, outermost first: the modal on top if any, else the main page and its current children.</summary>
        public static List<Page> Pages()
        {
            var paginas = new List<Page>();
            var app = Application.Current;
            var pagina = app?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? app?.MainPage;
            while (pagina != null)
            {
                paginas.Add(pagina);
                switch (pagina)
                {
                    case MasterDetailPage master:
                        pagina = master.IsPresented ? master.Master : master.Detail;
                        break;
                    case NavigationPage navegacao:
                        pagina = navegacao.CurrentPage;
                        break;
                    case TabbedPage abas:
                        pagina = abas.CurrentPage;
                        break;
                    case CarouselPage carrossel:
                        pagina = carrossel.CurrentPage;
                        break;
                    default:
                        pagina = null;
                        break;
                }
            }
            return paginas;
        }

        /// <summary>
        /// Sends Disappearing to the pages no longer shown and Appearing to the pages now shown,
        /// and gives each element shown its exported renderer. Runs on the UI thread.
        /// </summary>
        public static void Update()
        {
            var paginas = Pages();
            foreach (var pagina in _visiveis.Where(p => !paginas.Contains(p)).Reverse())
                pagina.SendDisappearing();
            _visiveis = paginas;
            foreach (var pagina in paginas)
                pagina.SendAppearing();
            Elements();
        }

        /// <summary>The elements shown on the innermost page, in order; the renderer of each is made on the way.</summary>
        public static List<Element> Elements()
        {
            var elementos = new List<Element>();
            foreach (var pagina in Pages())
                Render(pagina);
            var atual = Pages().LastOrDefault();
            if (atual != null)
                Walk(atual, elementos);
            return elementos;
        }

        /// <summary>The renderer the element got on the platform, if any.</summary>
        public static object Renderer(Element element)
        {
            return Renderers.TryGetValue(element, out var renderer) ? renderer : null;
        }

        /// <summary>
        /// Puts the element on the platform, as a renderer does: a page then sends the dialogs it
        /// held back, and the element gets its exported renderer, if any.
        /// </summary>
        private static void Render(Element element)
        {
            if (Renderers.TryGetValue(element, out _))
                return;
            if (element is VisualElement visual)
                visual.IsPlatformEnabled = true;
            var tipo = Registrar.Registered.GetHandlerType(element.GetType());
            if (tipo == null)
            {
                Renderers.Add(element, null);
                return;
            }
            var renderer = Activator.CreateInstance(tipo);
            Renderers.AddOrUpdate(element, renderer);
            if (element is Cell cell)
                tipo.GetMethod("GetCell")?.Invoke(renderer, new object[] { cell, null, null, Forms.Context });
            else
                tipo.GetMethod("SetElement")?.Invoke(renderer, new object[] { element });
        }

        private static void Walk(Element element, List<Element> elementos)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            Render(element);
            elementos.Add(element);
            switch (element)
            {
                case ListView lista:
                    if (lista.Header is Element cabecalho)
                        Walk(cabecalho, elementos);
                    foreach (var cell in Celulas(lista))
                        Walk(cell, elementos);
                    if (lista.Footer is Element rodape)
                        Walk(rodape, elementos);
                    return;
                case ViewCell celula:
                    if (celula.View != null)
                        Walk(celula.View, elementos);
                    return;
                case ContentPage pagina:
                    if (pagina.Content != null)
                        Walk(pagina.Content, elementos);
                    return;
            }
            foreach (var filho in ((IElementController)element).LogicalChildren.ToList())
                Walk(filho, elementos);
        }

        /// <summary>
        /// Where the user has been on a list: the rows already seen (by their item: a list may make
        /// new cells each time it is read), and the item the app last scrolled the list to.
        /// </summary>
        private class Rolagem
        {
            public readonly HashSet<object> Vistas = new HashSet<object>();

            public object Alvo;
        }

        /// <summary>
        /// The cells of the list as the list makes them (groups with their header cell first). Each
        /// row is told it appeared once, as the user sees it: from the item the app scrolled the
        /// list to, up to the top, then the rows below it (without a scroll, from the top down). A
        /// scroll by the app or a new ItemsSource shows the list again, so the rows appear again.
        /// Group headers are not rows: they are not told.
        /// </summary>
        public static List<Cell> Celulas(ListView lista)
        {
            if (!Rolagens.TryGetValue(lista, out var rolagem))
            {
                Rolagens.Add(lista, rolagem = new Rolagem());
                ((IListViewController)lista).ScrollToRequested += (sender, args) =>
                {
                    rolagem.Alvo = ((ITemplatedItemsListScrollToRequestedEventArgs)args).Item;
                    rolagem.Vistas.Clear();
                };
                lista.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == ListView.ItemsSourceProperty.PropertyName)
                        rolagem.Vistas.Clear();
                };
            }
            var itens = ((ITemplatedItemsView<Cell>)lista).TemplatedItems;
            var celulas = new List<Cell>();
            if (lista.IsGroupingEnabled)
            {
                for (var g = 0; g < itens.Count; g++)
                {
                    var grupo = itens.GetGroup(g);
                    celulas.Add(grupo.HeaderContent);
                    celulas.AddRange(grupo);
                }
            }
            else
                celulas.AddRange(itens);
            var linhas = celulas.Where(c => c != null && !(lista.IsGroupingEnabled && c.GetIsGroupHeader<ItemsView<Cell>, Cell>())).ToList();
            var alvo = linhas.FindIndex(c => rolagem.Alvo != null && Equals(c.BindingContext, rolagem.Alvo));
            var ordem = alvo < 0 ? linhas : linhas.Take(alvo + 1).Reverse().Concat(linhas.Skip(alvo + 1)).ToList();
            foreach (var celula in ordem)
            {
                if (rolagem.Vistas.Add(celula.BindingContext ?? celula))
                    lista.SendCellAppearing(celula);
            }
            return celulas.Where(c => c != null).ToList();
        }
    }
}
