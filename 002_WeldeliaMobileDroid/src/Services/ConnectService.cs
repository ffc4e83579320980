/*
 * Keeps one SignalR hub connection per app process, turns the server's push messages into local
 * syncs and state updates, and tells registered observers about each change in connection state.
 * ConfigurarHub builds the HubConnection, the two timers and the proxy handlers. Conectar or
 * ConectarAsync then starts the connection over server-sent events, with the session token as the
 * authorization header. HubOnStateChanged drives the timers: on Connected it stops reconnect
 * attempts, arms the keep-alive timer and syncs pending data. On Disconnected it arms a reconnect
 * unless Desconectar set StopManual. The keep-alive timer probes with TestarConexao, which
 * rebuilds everything through Reset when no Pong comes back, so ConfigurarHub must have run before
 * any connect or timer call.
 */
using Android.Util;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Droid.DroidService;
using Weldelia.Mobile.Droid.Services.Interfaces;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.MobileServices.Base;
using Weldelia.Models;
using Weldelia.Models.Contants;
using Weldelia.Models.Mensagem;
using Weldelia.Models.Notificacao;

namespace Weldelia.Mobile.Droid.Services
{
    /// <summary>
    /// Implements IConnectService. The hub, proxy, trace log and observer list are per instance,
    /// but the two timers and StopManual are static and shared.
    /// </summary>
    public class ConnectService : IConnectService
    {
        /// <summary>
        /// Observers get every state change. RegistrarObservador rejects duplicates, and
        /// NotificarConexao drops any observer that throws.
        /// </summary>
        private readonly List<IConnectObservator> _connectObservators = new List<IConnectObservator>();
        /// <summary>
        /// Replaced on every ConfigurarHub. Until the first call it is null, and GetStatus reports
        /// Disconnected.
        /// </summary>
        private HubConnection _hub;
        private IHubProxy _proxy;
        /// <summary>
        /// Trace writer for the hub. Its LastMessage tells the keep-alive timer whether any traffic
        /// was traced in the last minute.
        /// </summary>
        private MyLog _log;
        private DateTime? _ultimaSicronizacao;

        /// <summary>
        /// Static, so every instance shares these two timers, and each ConfigurarHub replaces them.
        /// </summary>
        private static Timer timerReconnect;
        private static Timer timerKeepAlive;

        /// <summary>
        /// Cleared by TestarConexao before it sends the probe and set by the Pong handler, so it
        /// shows whether a reply arrived within the probe's two-second wait.
        /// </summary>
        public bool _pong = false;
        /// <summary>
        /// Changed only by the Reconnected (true) and ConnectionSlow (false) events, not by
        /// StateChanged. It can therefore disagree with GetStatus.
        /// </summary>
        public bool Conectado { get; private set; }

        public ConnectionState GetStatus()
        {
            if (_hub == null)
                return ConnectionState.Disconnected;
            return _hub.State;
        }

        /// <summary>
        /// Set by Desconectar just before Stop so the Disconnected transition that follows does not
        /// arm the reconnect timer. HubOnStateChanged clears it on that transition.
        /// </summary>
        public static bool StopManual { get; set; }

        public void ConfigurarHub()
        {
            try
            {
                // Detaches this instance's handlers from any previous hub and timers first, so
                // their late events no longer reach this object. Stopping and disposing the old
                // hub is left to Reset.
                DesconfiguraHub();

                // A fresh log per connection, so LastMessage reflects only the new hub's traffic.
                _log = new MyLog();  
                // TraceLevels.All sends every trace line through _log, which keeps LastMessage
                // current while the connection is active.
                _hub = new HubConnection(Urls.UrlSignalR)
                {
                    TraceLevel = TraceLevels.All,
                    TraceWriter = _log
                };

                // Both timers are created stopped. The 10 s and 5 min intervals here are only
                // initial values, because HubOnStateChanged sets them again on each Connected or
                // Disconnected transition.
                timerReconnect = new Timer();
                timerReconnect.Interval = 10000;
                timerReconnect.Elapsed += timerReconnect_Elapsed;

                timerKeepAlive = new Timer();
                timerKeepAlive.Interval = 300000;
                timerKeepAlive.Elapsed += timerKeepAlive_Elapsed;

                _hub.Error += _hub_Error;
                _hub.ConnectionSlow += _hub_ConnectionSlow;
                _hub.Reconnecting += _hub_Reconnecting;
                _hub.Reconnected += _hub_Reconnected;
                _hub.StateChanged += HubOnStateChanged;

                // The proxy and all its handlers must exist before Start is called, because the
                // SignalR client does not allow hub proxies to be added once the connection has
                // started.
                _proxy = _hub.CreateHubProxy("WeldeliaHub");
                
                // Each server method name below is bound to a private handler. The names must
                // match the server's calls exactly, or those pushes are silently ignored.
                _proxy.On<long, bool>("NotificarOnline", (usuarioId, online) =>
                {
                   NotificarOnline(usuarioId, online);
                });

                // The server's reply to TestarHub. It only sets _pong.
                _proxy.On("Pong", () =>
                {
                    Pong();
                });

                _proxy.On<MensagemNotificacaoModel>("NotificarMensagem", (msg) =>
                {
                    NotificarMensagem(msg);
                });

                _proxy.On<MensagemStatusNotificationModel>("NotificarStatusMensagem", (status) =>
                {
                    NotificarStatusMensagem(status);
                });

                _proxy.On<MensagemDigitacaoNotificationModel>("NotificarDigitacao", (not) =>
                {
                    NotificarDigitacao(not);
                });

                _proxy.On("NotificarPublicacao", () =>
                {
                    NotificarPublicacao();
                });

                _proxy.On<Weldelia.Models.Publicacao.PublicacaoGosteiNotificationModel>("NotificarStatusPublicacao", (model) =>
                {
                    NotificarStatusPublicacao(model);
                });

                _proxy.On("NotificarEvento", () =>
                {
                    NotificarEvento();
                });

                _proxy.On("NotificarAtendimento", () =>
                {
                    NotificarAtendimento();
                });

                // Generic notification that is shown to the user instead of triggering a sync.
                _proxy.On<WeldeliaNotificacaoModel>("Notificar", (model) =>
                {
                    Notificar(model);
                });
            }
            catch (Exception ex)
            {
                // Failures are reported and not rethrown, so a later Conectar can still run
                // against a partly configured hub.
                ErrorHelper.TratarErro(this, "ConfigurarHub", ex);
            }
        }

        public void DesconfiguraHub()
        {
            try
            {
                // Nothing has been attached before the first ConfigurarHub, so there is nothing to
                // detach.
                if (_hub == null)
                    return;

                // The old timers and hub may still fire, but after this they no longer call into
                // this instance.
                timerReconnect.Elapsed -= timerReconnect_Elapsed;
                timerKeepAlive.Elapsed -= timerKeepAlive_Elapsed;

                _hub.Error -= _hub_Error;
                _hub.ConnectionSlow -= _hub_ConnectionSlow;
                _hub.Reconnecting -= _hub_Reconnecting;
                _hub.Reconnected -= _hub_Reconnected;
                _hub.StateChanged -= HubOnStateChanged;
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "DesconfiguraHub", ex);
            }
        }

        /// <summary>
        /// Round-trip probe. It clears _pong, asks the server through TestarHub with this
        /// connection's ConnectionId, waits 2000 ms, and then either rearms the keep-alive timer or
        /// calls Reset to rebuild and reconnect. Being async void, callers cannot await it, and its
        /// errors go only to ErrorHelper.
        /// </summary>
        public async void TestarConexao()
        {
            try
            {
                using (var servico = new ConfiguracaoMobileService(UnitOfWork.Current))
                {
                    _pong = false;

                    await servico.TestarHub(_hub.ConnectionId);

                    await Task.Delay(2000);

                    // A Pong that arrives after the 2 s wait is treated as missing, and the
                    // connection is reset.
                    if (_pong)
                    {
                        if (timerKeepAlive.Enabled == false)
                        {
                            timerKeepAlive.Start();
                        }
                    }
                    else
                    {
                        Reset();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "TestarConexao", ex);
            }
        }

        /// <summary>
        /// Returns without connecting when there is no foreground activity, when the hub is already
        /// connected, or when the session has no token. Because it reads _hub directly,
        /// ConfigurarHub must have run, or the resulting exception ends up in ErrorHelper.
        /// </summary>
        public async Task Conectar()
        {
            try
            {
                if (Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity == null)
                    return;

                if (_hub.State.Equals(ConnectionState.Connected))
                    return;

                using (var mobileService = new BaseMobileService(UnitOfWork.Current))
                {
                    if (mobileService.Sessao == null || String.IsNullOrEmpty(mobileService.Sessao.Token))
                    {
                        return;
                    }

                    // Clearing before adding means a reconnect with a refreshed token sends
                    // exactly one authorization header.
                    _hub.Headers.Clear();
                    _hub.Headers.Add("authorization", "Token " + mobileService.Sessao.Token);
                }

                var httpClient = new Microsoft.AspNet.SignalR.Client.Http.DefaultHttpClient();
                // Progress of the connection is reported through HubOnStateChanged. A failed start
                // is caught below and later leads to the Disconnected transition that arms a
                // reconnect.
                await _hub.Start(new ServerSentEventsTransport(httpClient));
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Conectar", ex);
            }
        }

        /// <summary>
        /// Synchronous variant that first checks IsOnline by blocking on .Result. It does not await
        /// Start, so it returns before the connection is up, and the outcome shows only through
        /// HubOnStateChanged and _hub_Error.
        /// </summary>
        public void ConectarAsync()
        {
            try
            {
                if (!UnitOfWork.Current.IsOnline().Result)
                {
                    return;
                }

                if (_hub.State == ConnectionState.Connected)
                {
                    return;
                }

                using (var mobileService = new BaseMobileService(UnitOfWork.Current))
                {
                    if (mobileService.Sessao == null || String.IsNullOrEmpty(mobileService.Sessao.Token))
                    {
                        return;
                    }

                    _hub.Headers.Clear();
                    _hub.Headers.Add("authorization", "Token " + mobileService.Sessao.Token);
                }

                if (UnitOfWork.Current.IsWifi().Result)
                {
                    var httpClient = new Microsoft.AspNet.SignalR.Client.Http.DefaultHttpClient();
                    _hub.Start(new ServerSentEventsTransport(httpClient));
                }
                else
                {
                    var httpClient = new Microsoft.AspNet.SignalR.Client.Http.DefaultHttpClient();
                    _hub.Start(new ServerSentEventsTransport(httpClient));
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "ConectarAsync", ex);
            }
        }

        /// <summary>
        /// Does nothing when there is no hub or it is already disconnected. StopManual is set
        /// before Stop so the resulting Disconnected transition does not schedule a reconnect.
        /// </summary>
        public void Desconectar()
        {
            try
            {
                if (_hub == null || _hub.State == ConnectionState.Disconnected)
                    return;

                StopManual = true;
                _hub.Stop();
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Desconectar", ex);
                // If stopping throws, Reset rebuilds the hub and connects again.
                Reset();
            }
        }

        /// <summary>
        /// Runs on every state change and reads the Wi-Fi status synchronously to choose the timer
        /// intervals. For example, on Connected over Wi-Fi the keep-alive fires every 30000 ms, and
        /// 60000 ms otherwise. On an unrequested Disconnected, the reconnect fires after 10000 ms
        /// on Wi-Fi, or 30000 ms otherwise. Other states, such as Connecting and Reconnecting, only
        /// notify observers.
        /// </summary>
        private void HubOnStateChanged(StateChange stateChange)
        {
            Log.Debug("WELDELIA - Service", String.Format("Status: {0} ID: {1}", stateChange.NewState, _hub.ConnectionId));                             
            
            var wifi = UnitOfWork.Current.IsWifi().Result;

            switch (stateChange.NewState)
            {
                case ConnectionState.Connected:
                    timerReconnect.Stop();
                    timerKeepAlive.Interval = (wifi) ? 30000 : 60000;
                    timerKeepAlive.Start();

                    // Every successful connect pushes any locally pending changes in the
                    // background.
                    Sincronizar();
                    break;
                case ConnectionState.Disconnected:
                    timerKeepAlive.Stop();

                    if (StopManual)
                    {
                        StopManual = false;
                    }
                    else
                    {
                        timerReconnect.Interval = (wifi) ? 10000 : 30000;
                        timerReconnect.Start();
                    }
                    break;
            }

            // Observers hear about every new state, including the intermediate ones.
            NotificarConexao(stateChange.NewState);
        }
        
        void _hub_Reconnecting()
        {
        }

        void _hub_Reconnected()
        {
            Conectado = true;
        }

        void _hub_ConnectionSlow()
        {
            Conectado = false;
        }

        /// <summary>
        /// Full rebuild. It detaches handlers first, then stops and disposes the timers and the
        /// hub, then configures a new hub and connects. Detaching before Stop keeps the resulting
        /// Disconnected event from reaching HubOnStateChanged and restarting a timer that is about
        /// to be disposed.
        /// </summary>
        public async void Reset()
        {
            DesconfiguraHub();
            try
            {
                if (_hub != null)
                {
                    timerReconnect?.Stop();
                    timerKeepAlive?.Stop();
                    timerReconnect?.Dispose();
                    timerKeepAlive?.Dispose();
                    _hub.Stop();
                    _hub.Dispose();
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Reset", ex);
            }
            // Runs even when teardown failed, so a new hub always replaces the old one.
            ConfigurarHub();
            await Conectar();
        }

        /// <summary>
        /// Stops itself first so only one attempt runs at a time. When the hub is not connected and
        /// the device is online it calls Conectar and stays stopped; a later Disconnected
        /// transition rearms it. Otherwise it rearms itself with its current interval.
        /// </summary>
        private async void timerReconnect_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {                
                timerReconnect.Stop();
                Log.Debug("WELDELIA - Service", "Tentando reconectar");

                var online = await UnitOfWork.Current.IsOnline();

                if (_hub.State != ConnectionState.Connected && online)
                {
                    await Conectar();
                }
                else
                {
                    timerReconnect.Start();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the translated message, and the timer is rearmed so
                // retries continue.
                var msg = FormatHelper.TraduzirMensagem(ex.Message);
                Log.Error("WELDELIA Log", String.Format("{0} ({1})", msg, "Erro tentando reconectar"));

                timerReconnect.Start();
            }
        }
        
        /// <summary>
        /// Stops itself, and if _log has traced nothing since one minute before DateTime.UtcNow, it
        /// starts TestarConexao without waiting for it. For example, a LastMessage from 90 s ago
        /// triggers the probe, while one from 20 s ago does not. It rearms only while the hub is
        /// connected.
        /// </summary>
        private async void timerKeepAlive_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {                               
                timerKeepAlive.Stop();

                if (_log.LastMessage < DateTime.UtcNow.AddMinutes(-1))
                {
                    TestarConexao();
                }

                if (_hub.State == ConnectionState.Connected)
                {
                    timerKeepAlive.Start();
                }                
            }
            catch
            {                
                // On any failure it stops the hub and falls back to the reconnect timer, at 10000
                // ms on Wi-Fi or 30000 ms otherwise.
                _hub.Stop();

                timerReconnect.Interval = await UnitOfWork.Current.IsWifi() ? 10000 : 30000;
                timerReconnect.Start();
            }
        }                

        /// <summary>
        /// Registering the same observer twice has no effect.
        /// </summary>
        public void RegistrarObservador(IConnectObservator o)
        {
            if (!_connectObservators.Contains(o))
                _connectObservators.Add(o);
        }

        public void RemoverObservador(IConnectObservator o)
        {
            if (_connectObservators.Contains(o))
                _connectObservators.Remove(o);
        }

        /// <summary>
        /// Iterates over a snapshot so entries can be removed during the loop. A null entry or an
        /// observer whose StatusAlterado throws is removed from the live list and is not called
        /// again.
        /// </summary>
        public void NotificarConexao(ConnectionState status)
        {
            foreach (var obs in _connectObservators.ToList())
            {
                try
                {
                    _connectObservators.Remove(null);
                    obs.StatusAlterado(status);
                }
                catch
                {
                    _connectObservators.Remove(obs);
                }
            }
        }

        void Pong()
        {
            _pong = true;
        }

        /// <summary>
        /// Runs the sync on the thread pool. StartNew with an async lambda returns a Task that is
        /// not awaited, so the outer catch sees only scheduling failures, and sync errors are
        /// handled by the inner catch. The sync call is skipped when the pending list is empty.
        /// </summary>
        void Sincronizar()
        {
            try
            {
                Task.Factory.StartNew(async () =>
                {
                    try
                    {
                        using (var servico = new ConfiguracaoMobileService(UnitOfWork.Current))
                        {
                            var pendencias = await servico.ListarSincronizacaoPendente();

                            if (pendencias.Count > 0)
                            {
                                await servico.SincronizarPendencias(pendencias, UnitOfWork.Current, true);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.TratarErro(this, "Sincronizar", ex);
                    }
                });
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Sincronizar", ex);
            }
        }
        
        /// <summary>
        /// Ignores typing notices for unknown conversations and notices that match the stored
        /// status and name, so AtualizarStatus runs only when something changed.
        /// </summary>
        void NotificarDigitacao(MensagemDigitacaoNotificationModel not)
        {
            try
            {
                using (var servico = new MensagemMobileService(UnitOfWork.Current))
                {
                    var conv = servico.ObterConversa(not.TipoConversa, not.ConversaId);

                    if (conv == null)
                        return;

                    if (conv.Digitando == not.Status && conv.DigitandoNome == not.NomeUsuario)
                        return;

                    conv.Digitando = not.Status;
                    conv.DigitandoNome = not.NomeUsuario;

                    servico.AtualizarStatus(conv);
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "NotificarDigitacao", ex);
            }
        }

        /// <summary>
        /// A status change in a person conversation resyncs only that ConversaId. Any other
        /// conversation type resyncs all group messages.
        /// </summary>
        async void NotificarStatusMensagem(MensagemStatusNotificationModel status)
        {
            try
            {
                using(var servico = new MensagemMobileService(UnitOfWork.Current))
                {
                    if (status.TipoConversa == TipoConversa.Pessoa)
                        await servico.SincronizarMensagems(status.ConversaId);
                    else
                        await servico.SincronizarMensagemsGrupo();
                }
            }
            catch(Exception ex)
            {
                ErrorHelper.TratarErro(this, "NotificarStatusMensagem", ex);
            }
        }

        /// <summary>
        /// Same routing as NotificarStatusMensagem: Pessoa syncs one conversation, and anything
        /// else syncs the groups.
        /// </summary>
        async void NotificarMensagem(MensagemNotificacaoModel msg)
        {
            try
            {
                using (var servico = new MensagemMobileService(UnitOfWork.Current))
                {
                    if(msg.TipoConversa == TipoConversa.Pessoa)
                        await servico.SincronizarMensagems(msg.ConversaId);
                    else
                        await servico.SincronizarMensagemsGrupo();
                }    
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "NotificarMensagem", ex);
            }
        }

        /// <summary>
        /// Uses the user id as the ConversaId of a Pessoa conversation. It skips unknown
        /// conversations and unchanged presence to avoid needless AtualizarStatus writes.
        /// </summary>
        public void NotificarOnline(long usuarioId, bool online)
        {
            try
            {
                using (var servico = new MensagemMobileService(UnitOfWork.Current))
                {
                    var conv = servico.ObterConversa(TipoConversa.Pessoa, usuarioId);

                    if (conv == null)
                        return;

                    if (conv.OnLine == online)
                        return;

                    conv.OnLine = online;

                    servico.AtualizarStatus(conv);
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "NotificarOnline", ex);
            }
        }

        async void NotificarPublicacao()
        {
            try
            {
                using (var servico = new PublicacaoMobileService(UnitOfWork.Current))
                {
                    await servico.Sincronizar();                    
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "NotificarPublicacao", ex);
            }
        }

        /// <summary>
        /// Ignores the update when there is no session or when UsuarioId is the current user's
        /// UserId. It also skips publications that are missing locally or marked Apagado; otherwise
        /// it copies the three counters from the model and saves.
        /// </summary>
        async void NotificarStatusPublicacao(Weldelia.Models.Publicacao.PublicacaoGosteiNotificationModel model)
        {
            try
            {
                using (var servico = new PublicacaoMobileService(UnitOfWork.Current))
                {
                    var sessao = new BaseMobileService(UnitOfWork.Current).Sessao;

                    if (sessao == null || sessao.UserId == model.UsuarioId)
                        return;

                    var pub = await servico.Obter(model.PublicacaoId);

                    if (pub == null || pub.Apagado)
                        return;

                    pub.TotalGostei = model.TotalGostei;
                    pub.TotalNaoGostei = model.TotalNaoGostei;
                    pub.TotalComentarios = model.TotalComentarios;

                    servico.AtualizarPublicacao(pub);
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "NotificarStatusPublicacao", ex);
            }
        }

        async void NotificarEvento()
        {
            try
            {
                using (var servico = new EventoMobileService(UnitOfWork.Current))
                {
                    await servico.Sincronizar(true);
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "NotificarEvento", ex);
            }
        }

        async void NotificarAtendimento()
        {
            try
            {
                using (var servico = new AtendimentoMobileService(UnitOfWork.Current))
                {
                    await servico.Sincronizar();
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "NotificarAtendimento", ex);
            }
        }

        /// <summary>
        /// Builds a new NotificationService for every message and shows the model directly.
        /// </summary>
        void Notificar(WeldeliaNotificacaoModel model)
        {
            try
            {
                var serv = new NotificationService();
                serv.Show(model);
            }
            catch(Exception ex)
            {
                ErrorHelper.TratarErro(this, "Notificar", ex);
            }
        }
        
        /// <summary>
        /// Silently drops certain expected network failures and reports everything else. Exact-type
        /// checks are used, so derived exception types are not filtered. SocketException,
        /// InvalidOperationException and TimeoutException are dropped only with the specific
        /// HResult values listed, while ProtocolViolationException is dropped regardless. The outer
        /// exception is tested first, then the exception unwrapped through GetError.
        /// </summary>
        private void _hub_Error(Exception obj)
        {                
            if (obj.GetType() == typeof(System.Net.Sockets.SocketException) && obj.HResult == -2147467259)
            {
                return;
            }

            if(obj.GetType() == typeof(System.Net.ProtocolViolationException))
            {
                return;
            }

            if (obj.GetType() == typeof(System.InvalidOperationException) && obj.HResult == -2146233079)
            {
                return;
            }

            if (obj.GetType() == typeof(System.TimeoutException) && obj.HResult == -2146233083)
            {
                return;
            }

            var ex = obj.GetError().Exception;
            
            if (ex != null)
            {
                if (ex.GetType() == typeof(System.Net.Sockets.SocketException) && ex.HResult == -2147467259)
                {
                    return;
                }

                if (ex.GetType() == typeof(System.Net.ProtocolViolationException))
                {
                    return;
                }

                if (ex.GetType() == typeof(System.InvalidOperationException) && ex.HResult == -2146233079)
                {
                    return;
                }

                if (ex.GetType() == typeof(System.TimeoutException) && ex.HResult == -2146233083)
                {
                    return;
                }

                ErrorHelper.TratarErro(this, "_hub_Error", ex);
            }
            else
            {
                // When GetError yields no inner exception, the original one is reported.
                ErrorHelper.TratarErro(this, "_hub_Error", obj);
            }
        }

        /// <summary>
        /// Configuring must come before connecting, because Conectar reads _hub and the static
        /// timers.
        /// </summary>
        public async Task Start()
        {
            ConfigurarHub();
            await Conectar();
        }

        /// <summary>
        /// Desconectar sets StopManual and stops the hub, and only then are the handlers detached.
        /// </summary>
        public async Task Stop()
        {
            Desconectar();
            DesconfiguraHub();
        }
    }
}
