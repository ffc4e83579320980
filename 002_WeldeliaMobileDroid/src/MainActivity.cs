/*
 * Serves as the app's Android launcher activity: it starts the Xamarin.Forms App, sets up XLabs
 * dependency resolution, registers for GCM and routes incoming intents. View and send intents are
 * turned into a local file path. Remote URIs are first fetched through DownloadHelper, local paths
 * are checked against the app's data directory, and the result goes to UploadService.EnviarAnexo.
 * A notification payload in the "objeto" extra is saved to settings on create, or opened through
 * NotificationService on a new intent. A static current instance hands ConnectService to later
 * instances, and OnResume/OnPause start and stop that connection and swap MensagemMobileService's
 * active and background conversation, gated by _fullLoad.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using Newtonsoft.Json;
using Syncfusion.SfNumericUpDown.XForms.Droid;
using Syncfusion.SfSchedule.Android;
using Syncfusion.SfSchedule.XForms;
using XLabs.Ioc;
using XLabs.Platform.Mvvm;
using Amazon.S3.Model;
using System.IO;
using Amazon;
using Gcm.Client;
using Weldelia.Mobile.Droid.Services;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Droid.Push;
using Java.Lang.Reflect;
using Weldelia.Mobile.MobileServices;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Plugin.CurrentActivity;
using Settings = Plugin.Settings.CrossSettings;
using Weldelia.Models.Notificacao;
using Acr.UserDialogs;
using Android;
using Android.Support.V7.View;
using Android.Support.V7.Widget;

namespace Weldelia.Mobile.Droid
{
    [Activity(Label = "NWO", Icon = "@drawable/icone", Theme = "@style/Theme.Splash", MainLauncher = true,
        ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize,
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, HardwareAccelerated = true, LaunchMode = Android.Content.PM.LaunchMode.SingleInstance)]
    [IntentFilter(new[] { Android.Content.Intent.ActionSend }, DataMimeType = @"application/*",
    Categories = new[] { Android.Content.Intent.CategoryDefault }, Icon = "@drawable/icone")]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {

        // Assigned in OnCreate to the newest instance, and read there first to inherit its
        // ConnectService; OnDestroy does not reset it.
        private static MainActivity current;
        // Starts false on each new instance. The first OnResume only sets it and returns, so that
        // resume skips reconnecting, and OnPause does nothing until it is set.
        public bool _fullLoad;
        public static MainActivity Current { get { return current; } }
        // Set true in OnResume and false in OnPause, but only once _fullLoad is set.
        public bool IsOpen { get; set; }
        // Either inherited from the previous instance in OnCreate or created there when no App
        // exists; it is not taken from the IoC container, even though SetIoc registers
        // IConnectService.
        public IConnectService ConnectService { get; set; }

        protected override void OnNewIntent(Intent intent)
        {
            Log.Debug("WELDELIA - MainActivity", "OnNewIntent");

            base.OnNewIntent(intent);

            // Replacing Intent is what makes the later reads of Intent in this method see the new
            // intent rather than the one that launched the activity.
            this.Intent = intent;

            if (intent.Action == Android.Content.Intent.ActionView)
            {
                var uri = intent.DataString;
                if (uri.Contains("file://"))
                {
                    uri = uri.Replace("file://", "");

                    // Paths inside the app's own data directory are dropped silently.
                    if (!IsPrivatePath(uri))
                        new UploadService().EnviarAnexo(uri);
                }
                else
                    DownloadFile(uri);
            }
            else if (intent.Action == Android.Content.Intent.ActionSend)
            {
                // The stream URI comes from EXTRA_STREAM; a null URI falls through both branches
                // and nothing happens.
                var uri = (Android.Net.Uri)Intent.GetParcelableExtra(Android.Content.Intent.ExtraStream);

                // A web URI, by its scheme, is downloaded; anything else is treated as a local path.
                if (uri?.Scheme == "http" || uri?.Scheme == "https")
                {
                    DownloadFile(uri.ToString());
                }
                else if (uri != null && !IsPrivatePath(uri.Path))
                {
                    new UploadService().EnviarAnexo(uri.Path);
                }
            }
            else if (intent.Extras != null && intent.Extras.ContainsKey("objeto") && Current != null)
            {
                var obj = Intent.Extras.GetString("objeto");
                var notifcacao = JsonConvert.DeserializeObject<WeldeliaNotificacaoModel>(obj);

                new NotificationService().OpenNotication(notifcacao);
                SetResult(Result.Ok);
            }
        }

        // Compares canonical paths, so ".." segments and links are resolved before the check. With
        // data dir "/d/app", "/d/app/../app/f" resolves to "/d/app/f" and is private. "/d/appx/f"
        // is not, because the separator is appended before the prefix test. Any failure to resolve
        // counts as private, so that path is never sent.
        private bool IsPrivatePath(string path)
        {
            try
            {
                var dataDir = new Java.IO.File(ApplicationInfo.DataDir).CanonicalPath;
                var target = new Java.IO.File(path).CanonicalPath;
                return target == dataDir || target.StartsWith(dataDir + Java.IO.File.Separator);
            }
            catch (Exception)
            {
                return true;
            }
        }

        // Called without awaiting, so callers continue while the download runs. If the file is
        // already complete after Construir, it is sent at once.
        static async void DownloadFile(String file)
        {
            DownloadHelper download = new DownloadHelper();
            download.Construir(file, PathService.GetName(file, TipoArquivo.Anexo), true);

            if (download.Status == StatusDownload.Completo)
            {
                file = download.Uri.AbsolutePath;
                new UploadService().EnviarAnexo(file);
            }
            else
            {
                // Otherwise a loading dialog is shown and the status is polled every 300 ms. The
                // loop ends only when the status becomes Completo or Erro; Erro shows an alert,
                // and Completo hides the dialog and sends the downloaded file's path.
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Baixando Arquivo");
                download.IniciarDownload();
                await System.Threading.Tasks.Task.Delay(300);
                while (download.Status != StatusDownload.Completo && download.Status != StatusDownload.Erro)
                {
                    await System.Threading.Tasks.Task.Delay(300);
                }

                if (download.Status == StatusDownload.Erro)
                {
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Erro ao baixar arquivo");
                }
                else
                {
                    file = download.Uri.AbsolutePath;
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    new UploadService().EnviarAnexo(file);
                }
            }
        }

        // The steps are ordered. The previous instance's ConnectService is read before current is
        // overwritten, layout resources and NoTitle are set before base.OnCreate, and Forms is
        // initialised before LoadApplication. Intents are routed only after the App is loaded.
        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                // A new activity on a surviving App takes the connection service of the one before.
                this.ConnectService = current?.ConnectService;
                current = this;

                ToolbarResource = Resource.Layout.Toolbar;
                TabLayoutResource = Resource.Layout.Tabbar;

                RequestWindowFeature(WindowFeatures.NoTitle);
                base.OnCreate(bundle);

                Log.Debug("WELDELIA - MainActivity", "OnCreate Step 1");


                // The resolver is set once per process. On later creations the existing
                // IXFormsApp, if it is the activity-typed kind, is pointed at this new activity.
                if (!XLabs.Ioc.Resolver.IsSet)
                {
                    this.SetIoc();
                }
                else
                {
                    XLabs.Platform.Mvvm.IXFormsApp<Xamarin.Forms.Platform.Android.FormsAppCompatActivity> app = XLabs.Ioc.Resolver.Resolve<IXFormsApp>() as XLabs.Platform.Mvvm.IXFormsApp<Xamarin.Forms.Platform.Android.FormsAppCompatActivity>;
                    if (app != null)
                    {
                        app.AppContext = this;
                    }
                }

                Log.Debug("WELDELIA - MainActivity", "OnCreate Step 2");
                try
                {
                    // Uses reflection to set ViewConfiguration's private sHasPermanentMenuKey flag
                    // to false, so the action bar behaves as if the device had no hardware menu
                    // key. Any failure is only logged.
                    var config = ViewConfiguration.Get(this);
                    var menuKeyField = Java.Lang.Class.FromType(typeof(ViewConfiguration)).GetDeclaredField("sHasPermanentMenuKey");
                    menuKeyField.Accessible = true;
                    if (menuKeyField != null)
                        menuKeyField.SetBoolean(config, false);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogPriority.Error, "WELDELIA Log", ex.Message);
                }

                Log.Debug("WELDELIA - MainActivity", "OnCreate Step 3");

                global::Xamarin.Forms.Forms.Init(this, bundle);
                Acr.UserDialogs.UserDialogs.Init(this);
                ImageCircle.Forms.Plugin.Droid.ImageCircleRenderer.Init();

                Log.Debug("WELDELIA - MainActivity", "OnCreate Step 4");
                // Every setting is cleared on each create. Afterwards the only stored value is the
                // launching intent's "objeto" payload, if it has one.
                Settings.Current.Clear();


                if (this.Intent.Extras != null && this.Intent.Extras.ContainsKey("objeto"))
                {
                    var obj = this.Intent.Extras.GetString("objeto");
                    Settings.Current.AddOrUpdateValue("objeto", obj);
                }

                Log.Debug("WELDELIA - MainActivity", "OnCreate Step 5");


                // A surviving App instance is reused as is. Otherwise a new ConnectService and
                // UnitOfWork are created and passed to a new App, together with the package name,
                // version name and screen size in pixels.
                if (App.Instance != null)
                {
                    Log.Debug("WELDELIA - MainActivity", "existe application");
                    LoadApplication(App.Instance);
                }
                else
                {
                    Log.Debug("WELDELIA - MainActivity", "Não Existe Application");
                    this.ConnectService = new ConnectService();
                    UnitOfWork.Current = new UnitOfWork();

                    LoadApplication(new App(UnitOfWork.Current, ApplicationContext.PackageName,
                        this.ConnectService, this.PackageManager.GetPackageInfo(this.PackageName, 0).VersionName,
                        Resources.DisplayMetrics.WidthPixels, Resources.DisplayMetrics.HeightPixels));
                }

                Log.Debug("WELDELIA - MainActivity", "OnCreate Step 7");

                // Both renderers are constructed and discarded. A failure from the schedule
                // renderer is ignored so that OnCreate carries on.
                new SfNumericUpDownRenderer();

                try
                {
                    new SfScheduleRenderer();
                }
                catch { }

                Log.Debug("WELDELIA - MainActivity", "OnCreate Step 8");

                // Registration errors are swallowed inside RegisterForGCM.
                RegisterForGCM();


                Log.Debug("WELDELIA - MainActivity", "OnCreate Step 9");

                Window.SetSoftInputMode(SoftInput.AdjustResize);

                // Applied after AdjustResize is set, using this activity and its WindowManager.
                global::AndroidBug5497WorkaroundForXamarinAndroid
                    .assistActivity(this, this.WindowManager);

                // The launching intent is routed the same way OnNewIntent routes later ones,
                // except that "objeto" payloads are only stored above, not opened.
                if (Intent.Action == Android.Content.Intent.ActionView)
                {
                    var uri = this.Intent.DataString;
                    if (uri.Contains("file://"))
                    {
                        uri = uri.Replace("file://", "");
                        if (!IsPrivatePath(uri))
                            new UploadService().EnviarAnexo(uri);
                    }
                    else
                        DownloadFile(uri);
                }
                else if (Intent.Action == Android.Content.Intent.ActionSend)
                {
                    var uri = (Android.Net.Uri)Intent.GetParcelableExtra(Android.Content.Intent.ExtraStream);
                    if (uri?.Scheme == "http" || uri?.Scheme == "https")
                    {
                        DownloadFile(uri.ToString());
                    }
                    else if (uri != null && !IsPrivatePath(uri.Path))
                    {
                        new UploadService().EnviarAnexo(uri.Path);
                    }
                }

                Log.Debug("WELDELIA - MainActivity", "OnCreate Step 10");

                SetResult(Result.Ok);
            }
            catch (Java.Lang.Exception ex)
            {
                try
                {
                    ErrorHelper.TratarErro(this, "OnCreate", ex);
                    Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                }
                catch { }
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            this.IsOpen = true;

            try
            {
                if (!_fullLoad)
                {
                    _fullLoad = true;
                    return;
                }

                // Restarts the connection whenever it is not in the Connected state, undoing the
                // Stop done in OnPause.
                if (this.ConnectService != null)
                {
                    if (this.ConnectService.GetStatus() != Microsoft.AspNet.SignalR.Client.ConnectionState.Connected)
                        this.ConnectService.Start();
                }

                // Restores the conversation that OnPause moved into ConversaBackground.
                if (Weldelia.Mobile.MobileServices.MensagemMobileService.ConversaBackground != null)
                    Weldelia.Mobile.MobileServices.MensagemMobileService.ConversaAtiva = Weldelia.Mobile.MobileServices.MensagemMobileService.ConversaBackground;
            }
            catch (Java.Lang.Exception ex)
            {
                ErrorHelper.TratarErro(this, "OnResume", ex);
            }
        }

        protected override void OnPause()
        {
            base.OnPause();

            if (!_fullLoad)
                return;

            this.IsOpen = false;

            try
            {
                // The connection is stopped only when the tracked current activity is a
                // MainActivity. If another activity type is tracked, the connection stays up and
                // the conversation stays active.
                if (CrossCurrentActivity.Current.Activity is MainActivity)
                {
                    if (this.ConnectService != null)
                        this.ConnectService.Stop();

                    // ConversaAtiva is moved to ConversaBackground and cleared; OnResume copies it
                    // back.
                    Weldelia.Mobile.MobileServices.MensagemMobileService.ConversaBackground = Weldelia.Mobile.MobileServices.MensagemMobileService.ConversaAtiva;
                    Weldelia.Mobile.MobileServices.MensagemMobileService.ConversaAtiva = null;
                }
            }
            catch (Java.Lang.Exception ex)
            {
                ErrorHelper.TratarErro(this, "OnPause", ex);
            }
        }

        protected override void OnDestroy()
        {
            // Clears the tracked activity before base teardown.
            CrossCurrentActivity.Current.Activity = null;
            base.OnDestroy();
        }

        public override void OnBackPressed()
        {
            // When the App does not allow back navigation, the task is moved to the background
            // instead of finishing, so the activity and App stay alive.
            if (App.Instance.DoBack)
                base.OnBackPressed();
            else
                MoveTaskToBack(true);
        }

        void RegisterForGCM()
        {
            try
            {
                // Device and manifest checks run before registering with the sender IDs; any
                // exception abandons registration silently.
                GcmClient.CheckDevice(this);
                GcmClient.CheckManifest(this);
                GcmClient.Register(this, GcmBroadcastReceiver.SENDER_IDS);
            }
            catch (System.Exception)
            {
            }
        }

        // Builds the container used on a process's first OnCreate. IDependencyContainer resolves
        // to the container itself, and IXFormsApp to the single instance created here.
        private void SetIoc()
        {
            var resolverContainer = new SimpleContainer();
            var app = new XLabs.Forms.XFormsAppDroid();

            resolverContainer.Register<XLabs.Platform.Device.IDevice>((t) => XLabs.Platform.Device.AndroidDevice.CurrentDevice)
                .Register<XLabs.Platform.Device.IDisplay>((t) => t.Resolve<XLabs.Platform.Device.IDevice>().Display)
                .Register<XLabs.Forms.Services.IFontManager>((t) => new XLabs.Forms.Services.FontManager(t.Resolve<XLabs.Platform.Device.IDisplay>()))
                .Register<XLabs.Platform.Services.ITextToSpeechService, XLabs.Platform.Services.TextToSpeechService>()
                .Register<XLabs.Platform.Services.Email.IEmailService, XLabs.Platform.Services.Email.EmailService>()
                .Register<XLabs.Platform.Services.Media.IMediaPicker, XLabs.Platform.Services.Media.MediaPicker>()
                .Register<IConnectService, ConnectService>()
                .Register<IXFormsApp>(app)
                .Register<IDependencyContainer>((t) => resolverContainer);

            XLabs.Ioc.Resolver.SetResolver(resolverContainer.GetResolver());
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);

                // Only request code 6 is handled. On Ok, a non-empty "Exception" extra goes to
                // Erro and otherwise "AccessToken" goes to Token. Canceled sets Erro. Each case
                // then runs UsuarioLogado with true if it can execute; any other result code does
                // nothing.
                if (requestCode == 6)
                {
                    if (resultCode == Result.Ok)
                    {
                        var accesstoken = data.GetStringExtra("AccessToken");
                        var erro = data.GetStringExtra("Exception");

                        if (!string.IsNullOrEmpty(erro))
                        {
                            App.FacebookService.Erro = erro;
                            if (App.FacebookService.UsuarioLogado.CanExecute(true))
                                App.FacebookService.UsuarioLogado.Execute(true);
                        }
                        else
                        {
                            App.FacebookService.Token = accesstoken;
                            if (App.FacebookService.UsuarioLogado.CanExecute(true))
                                App.FacebookService.UsuarioLogado.Execute(true);
                        }
                    }
                    else if (resultCode == Result.Canceled)
                    {
                        App.FacebookService.Erro = "Cancelado pelo usuário";
                        if (App.FacebookService.UsuarioLogado.CanExecute(true))
                            App.FacebookService.UsuarioLogado.Execute(true);
                    }
                }
            }
            catch (Java.Lang.Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            try
            {
                // Forwards results to Plugin.Permissions so its pending permission requests can
                // complete.
                Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
            catch (Java.Lang.Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            try
            {
                // The Home/up button goes through OnBackPressed, so the DoBack rule applies; false
                // is returned rather than calling the base handler.
                if (item.ItemId == Android.Resource.Id.Home)
                {
                    OnBackPressed();
                    return false;
                }

                return base.OnOptionsItemSelected(item);
            }
            catch (Java.Lang.Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                return base.OnOptionsItemSelected(item);
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                // Only the first item is promoted to show as an action when there is room.
                if (menu.HasVisibleItems && menu.GetItem(0) != null)
                {
                    MenuItemCompat.SetShowAsAction(menu.GetItem(0), MenuItemCompat.ShowAsActionIfRoom);
                }
            }
            catch (Java.Lang.Exception ex)
            {
                Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
            }

            return base.OnCreateOptionsMenu(menu);
        }

        public override void OnSupportActionModeStarted(Android.Support.V7.View.ActionMode mode)
        {
            try
            {
                base.OnSupportActionModeStarted(mode);

                mode.Title = FormatHelper.GetString("Acoes");
                var menu = mode.Menu;
                if (menu.HasVisibleItems)
                {
                    // The loop has no bound of its own. It stops when GetItem throws past the last
                    // item, and that catch breaks out of the loop.
                    for (int i = 0; ; i++)
                    {
                        try
                        {
                            MenuItemCompat.SetShowAsAction(menu.GetItem(i), MenuItemCompat.ShowAsActionIfRoom);
                        }
                        catch { break; }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "OnSupportActionModeStarted", ex);
            }
        }

        public override void OnLowMemory()
        {
            try
            {
                // The low-memory event is reported through ErrorHelper and then a forced
                // collection of all generations is run; failures of either are ignored before the
                // base handler runs.
                ErrorHelper.TratarErro(this, nameof(OnLowMemory), new Java.Lang.Exception("Uso da memoria crítico"));
                System.GC.Collect(System.GC.MaxGeneration, GCCollectionMode.Forced);
            }
            catch { }

            base.OnLowMemory();
        }
    }
}
