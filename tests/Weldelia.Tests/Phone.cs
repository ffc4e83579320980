using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace Weldelia.Tests
{
    /// <summary>Where the programs the tests start were built.</summary>
    internal static class Build
    {
        public static readonly string Raiz = Enumerable.Range(0, 8)
            .Select(n => Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, string.Concat(Enumerable.Repeat("../", n)))))
            .First(d => File.Exists(Path.Combine(d, "Weldelia.sln")));

        private static readonly string Configuracao = AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";

        public static string Programa(string projeto, string dll)
        {
            return Path.Combine(Raiz, "stubs", projeto, "bin", Configuracao, "net10.0", dll);
        }

        public static Process Iniciar(string dll, string argumentos, Action<ProcessStartInfo> ambiente = null)
        {
            var info = new ProcessStartInfo("dotnet", $"\"{dll}\" {argumentos}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                StandardOutputEncoding = Encoding.UTF8
            };
            ambiente?.Invoke(info);
            return Process.Start(info);
        }
    }

    /// <summary>The server stand-in, on a free port of this machine.</summary>
    public sealed class Server : IDisposable
    {
        private Process _processo;

        public Server()
        {
            var porta = new TcpListener(IPAddress.Loopback, 0);
            porta.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)porta.LocalEndpoint).Port}/";
            porta.Stop();
            Start();
        }

        public string Url { get; }

        public void Start()
        {
            _processo = Build.Iniciar(Build.Programa("Server", "Weldelia.Server.dll"), Url);
            var pronto = new ManualResetEventSlim();
            _processo.OutputDataReceived += (s, e) => { lock (_saida) _saida.AppendLine(e.Data); pronto.Set(); };
            _processo.BeginOutputReadLine();
            pronto.Wait();
        }

        private readonly StringBuilder _saida = new StringBuilder();

        /// <summary>The server's API as another client calls it: with a session token, or as a new install of the company.</summary>
        public JsonNode Call(string route, object body, string token = null)
        {
            using (var http = new HttpClient())
            {
                var pedido = new HttpRequestMessage(HttpMethod.Post, Url + "api/" + route) { Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json") };
                if (token != null)
                    pedido.Headers.Authorization = new AuthenticationHeaderValue("token", token);
                else
                    pedido.Headers.Add("empresaId", "1");
                return JsonNode.Parse(http.Send(pedido).Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>A session token of the user, for Call.</summary>
        public string LogIn(string email, string password)
        {
            return (string)Call("Usuario/Login", new { Email = email, Senha = password, Namespace = "com.weldelia.mobile" })["Entity"]["Token"];
        }

        /// <summary>What the server printed (e-mails it sent, errors the app reported).</summary>
        public string Output
        {
            get { lock (_saida) return _saida.ToString(); }
        }

        public void Stop()
        {
            _processo.Kill(true);
            _processo.WaitForExit();
        }

        public void Dispose()
        {
            Stop();
        }
    }

    /// <summary>The app on the phone stand-in: commands in, screen text out.</summary>
    public sealed class Phone : IDisposable
    {
        private readonly Process _processo;

        /// <summary>closed: the phone starts with the app not running (a push or a tap on its notification starts it).</summary>
        public Phone(Server server, string folder = null, string network = "wifi", bool closed = false)
        {
            Folder = folder ?? Path.Combine(Path.GetTempPath(), "weldelia-test-" + Guid.NewGuid().ToString("N"));
            _processo = Build.Iniciar(Build.Programa("Device", "Weldelia.Device.dll"), string.Empty, info =>
            {
                info.Environment["WELDELIA_PHONE"] = Folder;
                info.Environment["WELDELIA_SERVER"] = server.Url;
                info.Environment["AWS_ENDPOINT_URL_S3"] = server.Url;
                info.Environment["WELDELIA_YOUTUBE"] = server.Url;
                info.Environment["WELDELIA_NETWORK"] = network;
                info.Environment["WELDELIA_APP"] = closed ? "closed" : "open";
            });
        }

        /// <summary>The phone's storage: give it to a new Phone to start the app again on the same phone.</summary>
        public string Folder { get; }

        public string Do(string command)
        {
            _processo.StandardInput.WriteLine(command);
            var saida = new StringBuilder();
            string linha;
            while ((linha = _processo.StandardOutput.ReadLine()) != null && linha != "ok")
                saida.AppendLine(linha);
            return saida.ToString();
        }

        public string Screen()
        {
            return Do("screen");
        }

        /// <summary>How long a test waits for what it expects: room for a busy machine.</summary>
        public const int Wait = 60;

        /// <summary>The screen once it shows the text, or a failure after the time given.</summary>
        public string WaitFor(string text, int seconds = Wait)
        {
            var fim = DateTime.UtcNow.AddSeconds(seconds);
            string tela;
            while (!(tela = Screen()).Contains(text))
            {
                if (DateTime.UtcNow > fim)
                    throw new Xunit.Sdk.XunitException($"\"{text}\" not on the screen:\n{tela}");
                Thread.Sleep(300);
            }
            return tela;
        }

        /// <summary>Logs in from the login page; the screen once the home page shows.</summary>
        public string LogIn(string email, string password, bool keepLoggedIn = false)
        {
            WaitFor("entry login");
            Do("type login " + email);
            Do("type senha " + password);
            if (keepLoggedIn)
                Do("tap swLogin");
            Do("tap btnLogar");
            return WaitFor("tabs:");
        }

        /// <summary>Returns once the condition holds, or fails after the time given.</summary>
        public static void Until(Func<bool> condition, string what, int seconds = Wait)
        {
            var fim = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > fim)
                    throw new Xunit.Sdk.XunitException("not seen: " + what);
                Thread.Sleep(300);
            }
        }

        /// <summary>One value from the app's database.</summary>
        public T Query<T>(string sql)
        {
            using (var db = Database())
                return db.ExecuteScalar<T>(sql);
        }

        /// <summary>The app's database on the phone.</summary>
        public SQLite.SQLiteConnection Database()
        {
            return new SQLite.SQLiteConnection(Path.Combine(Folder, "data", "com.weldelia.mobile", "files", "weldelia300.db3"));
        }

        public void Dispose()
        {
            if (!_processo.HasExited)
            {
                _processo.StandardInput.WriteLine("quit");
                if (!_processo.WaitForExit(5000))
                    _processo.Kill(true);
            }
        }
    }
}
