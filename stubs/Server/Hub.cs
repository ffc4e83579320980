// Stand-in for the app's server: the SignalR 2 hub WeldeliaHub, over server-sent events (the
// transport the app uses), pushing server-to-client calls to the connections of a user.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace Weldelia.Server
{
    public class Hub
    {
        private class Conexao
        {
            public string Id { get; set; }

            public long UsuarioId { get; set; }

            public Channel<string> Mensagens { get; } = Channel.CreateUnbounded<string>();
        }

        private readonly Store _store;
        private readonly Dictionary<string, Conexao> _conexoes = new Dictionary<string, Conexao>();
        private long _mensagemId;

        public Hub(Store store)
        {
            _store = store;
        }

        public async Task Handle(HttpContext context, string action)
        {
            var token = context.Request.Query["connectionToken"].ToString();
            switch (action.ToLowerInvariant())
            {
                case "negotiate":
                    var usuarioId = Usuario(context);
                    if (usuarioId == null)
                    {
                        context.Response.StatusCode = 401;
                        return;
                    }
                    var conexao = new Conexao { Id = Guid.NewGuid().ToString(), UsuarioId = usuarioId.Value };
                    lock (_conexoes)
                        _conexoes[conexao.Id] = conexao;
                    // TryWebSockets is fixed to false, so a SignalR client skips WebSockets and
                    // uses the event stream that Transmitir serves; a real SignalR 2 server
                    // reports true where the host supports WebSockets.
                    await Json(context, new
                    {
                        Url = "/SignalR/Hubs/signalr",
                        ConnectionToken = conexao.Id,
                        ConnectionId = conexao.Id,
                        KeepAliveTimeout = 20.0,
                        DisconnectTimeout = 30.0,
                        ConnectionTimeout = 110.0,
                        TryWebSockets = false,
                        ProtocolVersion = "1.5",
                        TransportConnectTimeout = 5.0,
                        LongPollDelay = 0.0
                    });
                    return;
                case "connect":
                case "reconnect":
                    await Transmitir(context, token);
                    return;
                case "start":
                    await Json(context, new { Response = "started" });
                    return;
                case "ping":
                    await Json(context, new { Response = "pong" });
                    return;
                case "abort":
                    Fechar(token);
                    return;
                default:
                    // "send" (a hub method invoked by the client): the app invokes none.
                    context.Response.StatusCode = 404;
                    return;
            }
        }

        /// <summary>The user named by the connection's "authorization: Token X" header.</summary>
        private long? Usuario(HttpContext context)
        {
            var authorization = context.Request.Headers["authorization"].ToString().Split(' ');
            lock (_store)
                return authorization.Length == 2 && _store.Sessoes.TryGetValue(authorization[1], out var id) ? id : (long?)null;
        }

        private static Task Json(HttpContext context, object value)
        {
            context.Response.ContentType = "application/json; charset=utf-8";
            return context.Response.WriteAsync(JsonConvert.SerializeObject(value));
        }

        private async Task Transmitir(HttpContext context, string token)
        {
            Conexao conexao;
            lock (_conexoes)
                _conexoes.TryGetValue(token ?? string.Empty, out conexao);
            if (conexao == null)
            {
                context.Response.StatusCode = 404;
                return;
            }

            context.Response.ContentType = "text/event-stream";
            await context.Response.WriteAsync("data: initialized\n\n");
            await context.Response.WriteAsync("data: {\"C\":\"s-0\",\"S\":1,\"M\":[]}\n\n");
            await context.Response.Body.FlushAsync();
            NotificarOnline(conexao.UsuarioId, true);
            try
            {
                while (!context.RequestAborted.IsCancellationRequested)
                {
                    using (var espera = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted))
                    {
                        espera.CancelAfter(TimeSpan.FromSeconds(10));
                        string dados;
                        try
                        {
                            dados = await conexao.Mensagens.Reader.ReadAsync(espera.Token);
                        }
                        catch (OperationCanceledException) when (!context.RequestAborted.IsCancellationRequested)
                        {
                            dados = "{}";
                        }
                        catch (ChannelClosedException)
                        {
                            return;
                        }
                        await context.Response.WriteAsync("data: " + dados + "\n\n");
                        await context.Response.Body.FlushAsync();
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                Fechar(conexao.Id);
            }
        }

        private void Fechar(string id)
        {
            Conexao conexao;
            lock (_conexoes)
            {
                if (!_conexoes.TryGetValue(id ?? string.Empty, out conexao))
                    return;
                _conexoes.Remove(id);
            }
            conexao.Mensagens.Writer.TryComplete();
            if (!Online(conexao.UsuarioId))
                NotificarOnline(conexao.UsuarioId, false);
        }

        public bool Online(long usuarioId)
        {
            lock (_conexoes)
                return _conexoes.Values.Any(c => c.UsuarioId == usuarioId);
        }

        private void NotificarOnline(long usuarioId, bool online)
        {
            lock (_conexoes)
                foreach (var conexao in _conexoes.Values.Where(c => c.UsuarioId != usuarioId).Select(c => c.UsuarioId).Distinct().ToList())
                    Enviar(conexao, "NotificarOnline", usuarioId, online);
        }

        private static string Mensagem(long id, string metodo, object[] argumentos)
        {
            return JsonConvert.SerializeObject(new { C = "d-" + id, M = new[] { new { H = "WeldeliaHub", M = metodo, A = argumentos } } }, Api.Json);
        }

        /// <summary>Calls a client method on every connection of the user.</summary>
        public void Enviar(long usuarioId, string metodo, params object[] argumentos)
        {
            lock (_conexoes)
                foreach (var conexao in _conexoes.Values.Where(c => c.UsuarioId == usuarioId))
                    conexao.Mensagens.Writer.TryWrite(Mensagem(Interlocked.Increment(ref _mensagemId), metodo, argumentos));
        }

        /// <summary>Calls a client method on one connection.</summary>
        public bool EnviarConexao(string connectionId, string metodo, params object[] argumentos)
        {
            lock (_conexoes)
                return _conexoes.TryGetValue(connectionId ?? string.Empty, out var conexao)
                    && conexao.Mensagens.Writer.TryWrite(Mensagem(Interlocked.Increment(ref _mensagemId), metodo, argumentos));
        }
    }
}
