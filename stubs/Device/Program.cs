// Stand-in for the phone: a console program that starts the app as Android does (MainApplication,
// then MainActivity's OnCreate and OnResume) and plays the user, one command a line from standard
// input. The phone's storage is the folder WELDELIA_PHONE (default: weldelia-phone under the temp
// folder), its network WELDELIA_NETWORK (wifi, mobile or none). With WELDELIA_APP=closed the app is
// not launched: its process only runs what reaches it (a push), and a tap on its notification starts it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using StandIn;
using Xamarin.Forms.Platform.Android;
using Weldelia.Mobile.Droid;

namespace Weldelia.Device
{
    public static class Program
    {
        private static readonly List<Activity> Atividades = new List<Activity>();

        public static int Main()
        {
            Phone.DataDir = Environment.GetEnvironmentVariable("WELDELIA_PHONE") ?? Path.Combine(Path.GetTempPath(), "weldelia-phone");
            Phone.Network = Environment.GetEnvironmentVariable("WELDELIA_NETWORK") ?? "wifi";
            var manifesto = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;
            XNamespace android = "http://schemas.android.com/apk/res/android";
            AndroidHost.PackageName = (string)manifesto.Attribute("package");
            AndroidHost.VersionName = (string)manifesto.Attribute(android + "versionName");
            AndroidHost.ResourceClass = typeof(Resource);
            foreach (var texto in XDocument.Load(Path.Combine(AppContext.BaseDirectory, "strings.xml")).Root.Elements("string"))
            {
                var id = typeof(Resource.String).GetField((string)texto.Attribute("name"));
                if (id != null)
                    AndroidHost.Strings[(int)id.GetValue(null)] = texto.Value;
            }
            // The app's files and its ApplicationData folder live in its private folder, as on Android.
            var arquivos = Path.Combine(AndroidHost.DataDir, "files");
            Directory.CreateDirectory(arquivos);
            Environment.SetEnvironmentVariable("HOME", arquivos);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(arquivos, ".config")).FullName);

            AndroidHost.StartActivity = Iniciar;
            AndroidHost.StartService = IniciarServico;
            AndroidHost.SendBroadcast = Difundir;
            AndroidHost.Finish = Fechar;
            Executar(() =>
            {
                new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer).OnCreate();
                if (Environment.GetEnvironmentVariable("WELDELIA_APP") != "closed")
                    Iniciar(Application.Context, new Intent(Intent.ActionMain).SetClass(Application.Context, typeof(MainActivity)));
            });

            var tela = new Tela();
            string linha;
            while ((linha = Console.ReadLine()) != null)
            {
                var partes = linha.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                if (partes.Length == 0)
                    continue;
                try
                {
                    switch (partes[0].ToLowerInvariant())
                    {
                        case "quit":
                            return 0;
                        case "screen":
                            Console.WriteLine(Executar(() => tela.Mostrar(Atividades.LastOrDefault())));
                            break;
                        case "wait":
                            Esperar(TimeSpan.FromSeconds(double.Parse(partes[1], System.Globalization.CultureInfo.InvariantCulture)));
                            break;
                        case "answer":
                            tela.Responder(linha.Trim().Substring(partes[0].Length).Trim());
                            break;
                        case "back":
                            Executar(() => Atividades.LastOrDefault()?.OnBackPressed());
                            break;
                        case "pause":
                            Executar(() => AndroidHost.Pause(Atividades.Last()));
                            break;
                        case "resume":
                            Executar(() => AndroidHost.Resume(Atividades.Last()));
                            break;
                        case "type":
                            Executar(() => tela.Digitar(partes[1], partes.Length > 2 ? partes[2] : string.Empty));
                            break;
                        case "pick":
                            Executar(() => tela.Escolher(partes[1], partes.Length > 2 ? partes[2] : string.Empty));
                            break;
                        case "share":
                            Entregar(new Intent(Intent.ActionSend).PutExtra(Intent.ExtraStream, Android.Net.Uri.FromFile(new Java.IO.File(Resto(linha)))));
                            break;
                        case "view":
                            Entregar(new Intent(Intent.ActionView, Android.Net.Uri.Parse(Resto(linha))));
                            break;
                        case "push":
                            Executar(() => Empurrar(Resto(linha)));
                            break;
                        case "alarm":
                            Executar(() => (AndroidHost.Alarms.FirstOrDefault() ?? throw new InvalidOperationException("no alarm set")).Fire());
                            break;
                        case "pull":
                            Executar(() => tela.Puxar(partes.Length > 1 ? partes[1] : null));
                            break;
                        case "tap":
                            Executar(() => tela.Tocar(linha.Trim().Substring(partes[0].Length).Trim()));
                            break;
                        default:
                            Console.WriteLine("? " + linha);
                            break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("! " + (e.InnerException ?? e).Message);
                }
                Console.WriteLine("ok");
            }
            return 0;
        }

        private static string Resto(string linha)
        {
            linha = linha.Trim();
            return linha.Substring(linha.IndexOf(' ') + 1).Trim();
        }

        /// <summary>Another app hands the app an intent: it reaches MainActivity as on Android.</summary>
        private static void Entregar(Intent intent)
        {
            intent.SetClass(Application.Context, typeof(MainActivity));
            Iniciar(Application.Context, intent);
            Esperar(TimeSpan.Zero);
        }

        /// <summary>
        /// A push message as Gcm.Client hands it over: an intent with the RECEIVE action and the
        /// message's fields (a JSON object) as extras, to the app's GCM broadcast receiver.
        /// </summary>
        private static void Empurrar(string json)
        {
            var intent = new Intent(Gcm.Client.GcmServiceBase.ActionReceive);
            foreach (var campo in Newtonsoft.Json.Linq.JObject.Parse(json).Properties())
                intent.PutExtra(campo.Name, campo.Value.Type == Newtonsoft.Json.Linq.JTokenType.String ? (string)campo.Value : campo.Value.ToString(Newtonsoft.Json.Formatting.None));
            new Weldelia.Mobile.Droid.Push.GcmBroadcastReceiver().OnReceive(Application.Context, intent);
        }

        /// <summary>The app's own services run on a worker thread, as an IntentService does.</summary>
        private static void IniciarServico(Context contexto, Intent intent)
        {
            if (intent.ComponentType == null || !typeof(Service).IsAssignableFrom(intent.ComponentType))
            {
                Phone.Record("service: " + intent);
                return;
            }
            var servico = (Service)Activator.CreateInstance(intent.ComponentType);
            System.Threading.Tasks.Task.Run(() => servico.OnStartCommand(intent, 0, 1));
        }

        /// <summary>A broadcast to one of the app's receivers runs on the UI thread.</summary>
        private static void Difundir(Context contexto, Intent intent)
        {
            if (intent.ComponentType == null || !typeof(BroadcastReceiver).IsAssignableFrom(intent.ComponentType))
            {
                Phone.Record("broadcast: " + intent);
                return;
            }
            MainThread.Current.Post(_ => ((BroadcastReceiver)Activator.CreateInstance(intent.ComponentType)).OnReceive(contexto, intent), null);
        }

        /// <summary>Runs the work on the UI thread, then waits until the app is still.</summary>
        private static T Executar<T>(Func<T> trabalho)
        {
            T resultado = default(T);
            MainThread.Current.Run(() => resultado = trabalho()).GetAwaiter().GetResult();
            Esperar(TimeSpan.Zero);
            return resultado;
        }

        private static void Executar(Action trabalho)
        {
            Executar<object>(() =>
            {
                trabalho();
                return null;
            });
        }

        /// <summary>
        /// Lets the app run for the time given, then until its UI thread has been idle for a
        /// moment (or ten seconds have passed): pages shown meanwhile get their Appearing, due
        /// alarms fire.
        /// </summary>
        private static void Esperar(TimeSpan tempo)
        {
            var fim = DateTime.UtcNow + tempo;
            var limite = fim.AddSeconds(10);
            var parado = 0;
            while (DateTime.UtcNow < limite && (DateTime.UtcNow < fim || parado < 4))
            {
                Thread.Sleep(100);
                MainThread.Current.Run(() =>
                {
                    AndroidHost.FireDueAlarms(DateTimeOffset.Now);
                    if (Atividades.LastOrDefault() is FormsAppCompatActivity)
                        PhoneScreen.Update();
                }).Wait();
                parado = MainThread.Current.Idle ? parado + 1 : 0;
            }
        }

        /// <summary>The app's own activities run on the phone; any other intent is only recorded.</summary>
        private static void Iniciar(Context contexto, Intent intent)
        {
            var tipo = intent.ComponentType;
            if (tipo == null || !typeof(Activity).IsAssignableFrom(tipo))
            {
                Phone.Record("intent: " + intent);
                return;
            }
            MainThread.Current.Post(_ =>
            {
                var existente = Atividades.FirstOrDefault(a => a.GetType() == tipo && a is FormsAppCompatActivity);
                if (existente != null)
                {
                    AndroidHost.NewIntent(existente, intent);
                    return;
                }
                var atual = Atividades.LastOrDefault();
                if (atual != null)
                    AndroidHost.Pause(atual);
                var atividade = (Activity)Activator.CreateInstance(tipo);
                Atividades.Add(atividade);
                AndroidHost.Create(atividade, intent);
                AndroidHost.Resume(atividade);
            }, null);
        }

        private static void Fechar(Activity atividade)
        {
            Phone.Record("finish: " + atividade.GetType().Name);
            MainThread.Current.Post(_ =>
            {
                if (!Atividades.Remove(atividade))
                    return;
                AndroidHost.Pause(atividade);
                AndroidHost.Destroy(atividade);
                var anterior = Atividades.LastOrDefault();
                if (anterior != null)
                    AndroidHost.Resume(anterior);
            }, null);
        }
    }
}
