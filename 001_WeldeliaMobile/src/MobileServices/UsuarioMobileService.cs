/*
 * Manages the signed-in user's data on the device: the login and session rows, the user's own
 * profile with its additional fields, and cached copies of other users, read from and written to
 * the server API. Reads check the local database first, call the API only on a miss and store what
 * comes back, while background refreshes report newer data through two static observer lists.
 * Local edits such as likes are saved with Sincronizado cleared and later sent as one batch by
 * Sincronizar, which a static flag keeps from overlapping itself. Failures are logged through
 * GravaErro and then either rethrown or turned into null, false or an empty list.
 */
#region Referencia

#region .NET
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
#endregion

#region Shared
using Weldelia.Models;
using Weldelia.Models.Base;
using Weldelia.Models.Empresa;
using Weldelia.Models.Evento;
using Weldelia.Models.Usuario;
using Weldelia.Models.CadastroAdicional;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices.Base;
using Weldelia.Models.CampoAdicional;
using Weldelia.Models.Configuracao;
#endregion

#region Mobile
using Weldelia.Mobile.MobileServices.Interfaces;
#endregion
#endregion

namespace Weldelia.Mobile.MobileServices
{
    public class UsuarioMobileService : BaseMobileService
    {
        /// <summary>
        /// Observer lists are static, so every instance of the service notifies the same registered
        /// listeners; Lock guards both lists.
        /// </summary>
        private static readonly IList<IUsuarioObserver> Observadores = new List<IUsuarioObserver>();
        private static readonly IList<IUsuarioPerfilObserver> PerfilObservadores = new List<IUsuarioPerfilObserver>();
        private static readonly object Lock = new object();

        /// <summary>
        /// Set only while Sincronizar runs; a second call that sees it set returns true at once
        /// without sending anything.
        /// </summary>
        public static bool AtualizandoStatus = false;


        /// <summary>
        /// Registra um Observador que deverá ser Notificado das Alterações deste Elemento
        /// </summary>
        /// <param name="o">O Elemento Observador</param>
        public static void RegistrarObservador(IUsuarioObserver o)
        {
            lock (Lock)
            {
                // A duplicate registration is ignored, so each observer receives each notification
                // once.
                if (!Observadores.Contains(o))
                {
                    Observadores.Add(o);
                }
            }
        }

        /// <summary>
        /// Remove este Elemento da lista de Observadores
        /// </summary>
        /// <param name="o">O Elemento Observador</param>
        public static void RemoverObservador(IUsuarioObserver o)
        {
            lock (Lock)
            {
                // Removing an observer that was never registered does nothing.
                if (Observadores.Contains(o))
                {
                    Observadores.Remove(o);
                }
            }
        }

        /// <summary>
        /// Registra um Observador que deverá ser Notificado das Alterações deste Elemento
        /// </summary>
        /// <param name="o">O Elemento Observador</param>
        public static void RegistrarObservador(IUsuarioPerfilObserver o)
        {
            lock (Lock)
            {
                if (!PerfilObservadores.Contains(o))
                {
                    PerfilObservadores.Add(o);
                }
            }
        }

        /// <summary>
        /// Remove este Elemento da lista de Observadores
        /// </summary>
        /// <param name="o">O Elemento Observador</param>
        public static void RemoverObservador(IUsuarioPerfilObserver o)
        {
            lock (Lock)
            {
                if (PerfilObservadores.Contains(o))
                {
                    PerfilObservadores.Remove(o);
                }
            }
        }

        /// <summary>
        /// Notificar os Observadores que este Elemento Foi Alterado
        /// </summary>
        internal void NotificarObservadores(UsuarioPerfilModel user)
        {
            lock (Lock)
            {
                // The loop walks a ToList snapshot, so removing a failing observer inside it does
                // not break the enumeration. Callbacks run while Lock is held, so another thread
                // that registers or removes an observer waits until every callback has finished.
                foreach (IUsuarioPerfilObserver o in PerfilObservadores.ToList())
                {
                    try
                    {
                        o.UpdateItem(user);
                    }
                    catch
                    {
                        // An observer whose UpdateItem throws is dropped for good and gets no
                        // later notifications.
                        PerfilObservadores.Remove(o);
                    }
                }
            }
        }

        /// <summary>
        /// Notificar os Observadores que este Elemento Foi Alterado
        /// </summary>
        internal void NotificarObservadores(UsuarioMobileModel user)
        {
            lock (Lock)
            {
                foreach (IUsuarioObserver o in Observadores.ToList())
                {
                    try
                    {
                        o.UpdateItem(user);
                    }
                    catch
                    {
                        Observadores.Remove(o);
                    }
                }
            }
        }

        /// <summary>
        /// Notificar os Observadores que este Elemento Foi Alterado
        /// </summary>
        internal void NotificarObservadores(IList<UsuarioMobileModel> lista)
        {
            lock (Lock)
            {
                // An empty batch notifies nobody.
                if (!lista.Any()) return;
                foreach (IUsuarioObserver o in Observadores.ToList())
                {
                    try
                    {
                        o.UpdateList(lista);
                    }
                    catch
                    {
                        Observadores.Remove(o);
                    }
                }
            }
        }


        public UsuarioMobileService(IUnitOfWork sqLite)
            : base(sqLite)
        {
            // These tables must exist before any method below reads them, so they are set up at
            // construction with false; Logout later passes true for the user-related tables.
            TableCreate(typeof(LoginModel), false);
            TableCreate(typeof(UsuarioMobileModel), false);
            TableCreate(typeof(UsuarioCadastroModel), false);
            TableCreate(typeof(UsuarioPerfilModel), false);
            TableCreate(typeof(CampoAdicionalUsuarioModel), false);
        }




        public LoginModel ObterLogin()
        {
            try
            {
                return DbConnection.ObterPrimeiro<LoginModel>();
            }
            catch (Exception error)
            {
                GravaErro(this, "ObterLogin", error);
                // Callers must treat null as both no stored login and a failed read.
                return null;
            }
        }

        /// <summary>
        /// Clears the stored login and session, then calls TableCreate with true for every cached
        /// table. MensagemMobileModel is passed false, and only its private-conversation rows are
        /// deleted by the SQL at the end.
        /// </summary>
        public async Task<bool> Logout()
        {
            try
            {
                await Task.Delay(500);
                DbConnection.RemoverTodos<LoginModel>();
                DbConnection.RemoverTodos<SessionModel>();

                TableCreate(typeof(AtendimentoMobileModel), true);
                TableCreate(typeof(AtendimentoAssuntoModel), true);
                TableCreate(typeof(EventoMobileModel), true);
                TableCreate(typeof(EventoComentarioModel), true);
                TableCreate(typeof(EventoUsuarioModel), true);
                TableCreate(typeof(UsuarioPerfilModel), true);
                TableCreate(typeof(UsuarioBloqueioModel), true);
                TableCreate(typeof(UsuarioFavoritoModel), true);
                TableCreate(typeof(UsuarioMobileModel), true);
                TableCreate(typeof(PublicacaoMobileModel), true);
                TableCreate(typeof(ConversaMobileModel), true);
                TableCreate(typeof(MensagemMobileModel), false);
                TableCreate(typeof(CompromissoMobileModel), true);
                TableCreate(typeof(CompromissoUsuarioMobileModel), true);
                TableCreate(typeof(CompromissoAnexoMobileModel), true);
                TableCreate(typeof(CadastroAdicionalModel), true);
                TableCreate(typeof(CadastroAdicionalItemModel), true);
                TableCreate(typeof(CampoAdicionalModel), true);
                TableCreate(typeof(CampoAdicionalUsuarioModel), true);
                DbConnection.Execute("DELETE FROM MensagemMobileModel WHERE TipoConversa=?", TipoConversa.Privada);

                return true;
            }
            catch (Exception error)
            {
                GravaErro(this, "Logout", error);
                return false;
            }
        }

        /// <summary>
        /// Cache-first read of the user's own profile, with additional fields attached from their
        /// own table. With an empty cache it needs a connection. The SemInternet exception and API
        /// errors are caught below, so the caller gets null instead of an exception.
        /// </summary>
        public async Task<UsuarioPerfilModel> ObterPerfil(bool sincronizar = true)
        {
            try
            {
                var obj = DbConnection.ObterPrimeiro<UsuarioPerfilModel>();
                if (obj == null)
                {
                    if (!await UnitOfWork.IsOnline())
                    { throw new Exception("SemInternet"); }

                    var r = await GetApiReturn<ReturnModel<UsuarioPerfilModel>>("Usuario/ObterPerfil", TipoAutorizacao.Usuario);
                    if (r.IsError)
                    {
                        var er = new Exception(r.Message);
                        GravaErro(this, "ObterPerfil", er);
                        throw er;
                    }
                    // Both tables are cleared before saving, so each holds only the current user's
                    // profile and its fields.
                    DbConnection.RemoverTodos<UsuarioPerfilModel>();
                    DbConnection.RemoverTodos<CampoAdicionalUsuarioModel>();
                    DbConnection.Salvar(r.Entity);
                    if (r.Entity.CamposAdicionais != null && r.Entity.CamposAdicionais.Any())
                    {
                        DbConnection.SalvarLista(r.Entity.CamposAdicionais);
                    }
                    return r.Entity;
                }
                // Every CampoAdicionalUsuarioModel row is attached, which is right only because
                // the saves above keep that table limited to this profile.
                obj.CamposAdicionais = DbConnection.Listar<CampoAdicionalUsuarioModel>();
                if (!sincronizar)
                { return obj; }

                // Not awaited: the cached profile returns at once, and if the server has a newer
                // DataAtualizacao, SincronizarPerfil stores it and tells the profile observers.
                Task.Factory.StartNew(() => SincronizarPerfil());
                return obj;
            }
            catch (Exception error)
            {
                GravaErro(this, "ObterPerfil", error);
                return null;
            }
        }

        /// <summary>
        /// Id 0 is answered with a UsuarioMobileModel built from the company record (photo, name,
        /// public message, always online), which is never saved locally. Other ids are read from
        /// the cache, fetched and saved on a miss, or refreshed in the background when sincronizar
        /// is true.
        /// </summary>
        public async Task<UsuarioMobileModel> ObterUsuario(long usuarioId, bool sincronizar = false)
        {
            try
            {
                if (usuarioId == 0)
                {
                    using (var servico = new EmpresaMobileService(UnitOfWork))
                    {
                        var e = await servico.Obter(true);
                        return new UsuarioMobileModel
                        {
                            Id = 0,
                            Foto = e.Foto,
                            Nome = e.Nome,
                            Mensagem = e.MensagemPublica,
                            OnLine = true
                        };
                    }
                }
                var obj = DbConnection.Obter<UsuarioMobileModel>(usuarioId);
                if (obj == null)
                {
                    if (!await UnitOfWork.IsOnline())
                    { throw new Exception("SemInternet"); }

                    var r = await GetApiReturn<ReturnModel<UsuarioMobileModel>>("Usuario/ObterMobile", TipoAutorizacao.Usuario, usuarioId);
                    if (r.IsError)
                    {
                        var er = new Exception(r.Message);
                        GravaErro(this, "ObterUsuario", er);
                        throw er;
                    }
                    DbConnection.Salvar(r.Entity);
                    return r.Entity;
                }
                if (sincronizar)
                {
                    // Not awaited, so the cached copy is returned right away and the refreshed
                    // copy reaches listeners through NotificarObservadores.
                    SincronizarUsuario(usuarioId);
                }
                return obj;
            }
            catch (Exception error)
            {
                GravaErro(this, "ObterUsuario", error);
                return null;
            }
        }


        /// <summary>
        /// Toggles the like and moves the count by one: Gostei false with TotalGostei 4 becomes
        /// true with 5, and toggling back gives 4. Clearing Sincronizado puts the row into
        /// Sincronizar's Sincronizado=0 query. This method has no try, so database errors reach the
        /// caller.
        /// </summary>
        public async Task MudarGostar(UsuarioMobileModel user)
        {
            user.Sincronizado = false;
            user.Gostei = !user.Gostei;
            user.TotalGostei = user.Gostei ? user.TotalGostei + 1 : user.TotalGostei - 1;
            user.DataAtualizacao = DateTime.UtcNow;
            DbConnection.Salvar(user);
            // Sincronizar also returns true when another run is already in progress; this row then
            // stays marked unsent and goes out in a later run.
            var res = await Sincronizar();
            if (res)
            {
                this.NotificarObservadores(user);
            }
        }


        public async Task<bool> Logar(LoginModel login)
        {
            // The connectivity check sits outside the try, so a SemInternet exception reaches the
            // caller without being logged.
            var isOnline = await UnitOfWork.IsOnline();
            if (!isOnline)
            {
                throw new Exception("SemInternet");
            }

            try
            {
                var r = await PostApiReturn<ReturnModel<SessionModel>>("Usuario/Login", TipoAutorizacao.Nenhum, login);
                if (r.IsError)
                {
                    throw new Exception(r.Message);
                }
                // A null session with no error returns false and leaves the stored session and
                // login untouched.
                if (r.Entity == null)
                {
                    return false;
                }
                // The session and login are replaced only after the server accepts them, so each
                // table keeps a single row.
                DbConnection.RemoverTodos<SessionModel>();
                DbConnection.Salvar(r.Entity);
                DbConnection.RemoverTodos<LoginModel>();
                DbConnection.Salvar(login);

                return true;
            }
            catch (Exception error)
            {
                GravaErro(this, "Logar", error);
                throw;
            }
        }

        /// <summary>
        /// Registers online and, when a session comes back, stores it together with a LoginModel
        /// built from the registration e-mail, password, device data and the company Namespace. The
        /// session is saved before the company lookup, so if that lookup throws, the new session
        /// stays stored while the old LoginModel is already gone.
        /// </summary>
        public async Task<bool> Cadastrar(UsuarioCadastroModel param)
        {
            var isOnline = await UnitOfWork.IsOnline();
            if (!isOnline)
            {
                throw new Exception("SemInternet");
            }

            try
            {
                var r = await PostApiReturn<ReturnModel<SessionModel>>("Usuario/Cadastrar", TipoAutorizacao.Nenhum, param);
                if (r.IsError)
                {
                    throw new Exception(r.Message);
                }
                if (r.Entity == null)
                {
                    return false;
                }
                DbConnection.RemoverTodos<SessionModel>();
                DbConnection.Salvar(r.Entity);
                DbConnection.RemoverTodos<LoginModel>();
                var e = await new EmpresaMobileService(UnitOfWork).Obter(true);
                var l = new LoginModel(param.Email, param.Senha, e.Namespace)
                {
                    DeviceName = param.DeviceModel,
                    DeviceToken = param.DeviceToken,
                    DeviceOS = param.DeviceOS,
                    LoginAutomatico = param.LoginAutomatico
                };
                DbConnection.Salvar(l);
                return true;
            }
            catch (Exception error)
            {
                GravaErro(this, "Cadastrar", error);
                throw;
            }
        }

        /// <summary>
        /// Returns the server's boolean; a connectivity or API error is rethrown to the caller.
        /// </summary>
        public async Task<bool> RecuperarSenha(RecuperarSenhaModel pRecuperarSenha)
        {
            var isOnline = await UnitOfWork.IsOnline();
            if (!isOnline)
            {
                throw new Exception("SemInternet");
            }

            try
            {
                var r = await PostApiReturn<ReturnBooleanModel>("Usuario/RecuperarSenha", TipoAutorizacao.Nenhum, pRecuperarSenha);
                if (r.IsError)
                {
                    throw new Exception(r.Message);
                }

                return r.Result;
            }
            catch (Exception error)
            {
                GravaErro(this, "RecuperarSenha", error);
                throw;
            }
        }

        /// <summary>
        /// Unlike most calls here, being offline returns false instead of throwing.
        /// </summary>
        public async Task<bool> SalvarPerfil(UsuarioPerfilModel param)
        {
            var isOnline = await UnitOfWork.IsOnline();
            if (!isOnline)
            {
                return false;
            }

            try
            {
                var r = await PostApiReturn<ReturnModel<UsuarioPerfilModel>>("Usuario/SalvarPerfilModel", TipoAutorizacao.Usuario, param);
                if (r.IsError)
                {
                    // When the server rejects the save, the caller's edited profile and fields are
                    // still stored locally before the error is thrown, so the edits stay on the
                    // device.
                    DbConnection.RemoverTodos<UsuarioPerfilModel>();
                    DbConnection.RemoverTodos<CampoAdicionalUsuarioModel>();
                    DbConnection.Salvar(param);
                    if (param.CamposAdicionais != null && param.CamposAdicionais.Any())
                    {
                        DbConnection.SalvarLista(param.CamposAdicionais);
                    }

                    throw new Exception(r.Message);
                }
                // On success the server's copy replaces the local one, since the server returns
                // the profile it now holds.
                DbConnection.RemoverTodos<UsuarioPerfilModel>();
                DbConnection.RemoverTodos<CampoAdicionalUsuarioModel>();
                DbConnection.Salvar(r.Entity);
                if (r.Entity.CamposAdicionais != null && r.Entity.CamposAdicionais.Any())
                {
                    DbConnection.SalvarLista(r.Entity.CamposAdicionais);
                }

                return true;
            }
            catch (Exception error)
            {
                GravaErro(this, "SalvarPerfil", error);
                throw;
            }
        }

        /// <summary>
        /// After a non-error reply, the stored login gets SenhaNova so saved credentials stay in
        /// step; this happens whatever r.Result says and is skipped when no login is stored.
        /// </summary>
        public async Task<bool> AlterarSenha(AlterarSenhaModel param)
        {
            var isOnline = await UnitOfWork.IsOnline();
            if (!isOnline)
            {
                throw new Exception("SemInternet");
            }

            try
            {
                var r = await PostApiReturn<ReturnBooleanModel>("Usuario/AlterarSenha", TipoAutorizacao.Usuario, param);
                if (r.IsError)
                {
                    throw new Exception(r.Message);
                }

                var lLogin = DbConnection.ObterPrimeiro<LoginModel>();
                if (lLogin != null)
                {
                    lLogin.Senha = param.SenhaNova;
                    DbConnection.RemoverTodos<LoginModel>();
                    DbConnection.Salvar(lLogin);
                }

                return r.Result;
            }
            catch (Exception error)
            {
                GravaErro(this, "AlterarSenha", error);
                throw;
            }
        }

        public async Task<bool> AlterarLocalizacao(AlterarLocalizacaoModel param)
        {
            var eu = DbConnection.ObterPrimeiro<UsuarioPerfilModel>();
            // Returns false with no profile, or when both coordinates differ by less than 0.00001:
            // a stored latitude of -23.550000 and a new one of -23.550004 differ by 0.000004, so
            // with a close longitude nothing is sent.
            if (eu == null || (Math.Abs(eu.Latitude - param.Latitude) < 0.00001 && Math.Abs(eu.Longitude - param.Longitude) < 0.00001))
            {
                return false;
            }
            // Only the in-memory profile changes here; it is written to the database only after
            // the server call succeeds, so offline calls leave the stored position as it was.
            eu.Latitude = param.Latitude;
            eu.Longitude = param.Longitude;

            var isOnline = await UnitOfWork.IsOnline();
            if (!isOnline)
            {
                return false;
            }


            try
            {
                var r = await PostApiReturn<ReturnBooleanModel>("Usuario/AlterarLocalizacao", TipoAutorizacao.Usuario, param);
                if (r.IsError)
                {
                    throw new Exception(r.Message);
                }
                // Only the profile table is rewritten; the CampoAdicionalUsuarioModel rows stay as
                // they are.
                DbConnection.RemoverTodos<UsuarioPerfilModel>();
                DbConnection.Salvar(eu);

                return r.Result;
            }
            catch (Exception error)
            {
                GravaErro(this, "AlterarLocalizacao", error);
                return false;
            }
        }

        /// <summary>
        /// Results are never cached. Offline throws, while an API or other error is logged (API
        /// errors twice) and yields an empty list.
        /// </summary>
        public async Task<List<UsuarioMobileModel>> ListarUsuarios(ListConfigModel<UsuarioMobileModel> config)
        {
            var isOnline = await UnitOfWork.IsOnline();
            if (!isOnline)
            {
                throw new Exception("SemInternet");
            }

            try
            {
                var r = await PostApiReturn<ReturnListModel<UsuarioMobileModel>>("Usuario/ListarMobile", TipoAutorizacao.Usuario, config);
                if (r.IsError)
                {
                    var er = new Exception(r.Message);
                    GravaErro(this, "ListarUsuarios", er);
                    throw er;
                }

                return r.List;
            }
            catch (Exception error)
            {
                GravaErro(this, "ListarUsuarios", error);
                return new List<UsuarioMobileModel>();
            }
        }

        /// <summary>
        /// Besides returning who liked the user, it corrects the cached TotalGostei to the server's
        /// RecordCount: a cached 4 against a server count of 6 becomes 6 and observers are told.
        /// config.ObjectFilter must be set, otherwise the exception is caught and an empty list
        /// comes back.
        /// </summary>
        public async Task<List<UsuarioGosteiModel>> ListarGostei(ListConfigModel<UsuarioMobileModel> config)
        {
            var isOnline = await UnitOfWork.IsOnline();
            if (!isOnline)
            {
                throw new Exception("SemInternet");
            }

            try
            {
                var r = await PostApiReturn<ReturnListModel<UsuarioGosteiModel>>("Usuario/ListarGostei", TipoAutorizacao.Usuario, config);
                if (r.IsError)
                {
                    var er = new Exception(r.Message);
                    GravaErro(this, "ListarGostei", er);
                    throw er;
                }
                var o = DbConnection.Obter<UsuarioMobileModel>(config.ObjectFilter.Id);
                if (o != null && o.TotalGostei != r.ListConfig.RecordCount)
                {
                    o.TotalGostei = r.ListConfig.RecordCount;
                    o.DataAtualizacao = DateTime.UtcNow;
                    DbConnection.Salvar(o);
                    NotificarObservadores(o);
                }
                return r.List;
            }
            catch (Exception error)
            {
                GravaErro(this, "ListarGostei", error);
                return new List<UsuarioGosteiModel>();
            }
        }

        /// <summary>
        /// Sends every local user row with Sincronizado=0 in one request and marks them sent only
        /// when the server answers true. Returns true for nothing to send, for success, or when
        /// another run is active; returns false when offline, on an API error or when the result is
        /// false.
        /// </summary>
        public async Task<bool> Sincronizar()
        {
            if (AtualizandoStatus)
            {
                return true;
            }
            AtualizandoStatus = true;
            try
            {
                var isOnline = await UnitOfWork.IsOnline();
                if (!isOnline)
                {
                    return false;
                }

                // Only rows flagged by local edits such as MudarGostar are selected; rows saved
                // from the API are not picked up unless they were saved with Sincronizado cleared.
                var lista = DbConnection.Listar<UsuarioMobileModel>("SELECT * FROM UsuarioMobileModel WHERE Sincronizado=0");
                if (!lista.Any())
                {
                    return true;
                }
                var r = await PostApiReturn<ReturnBooleanModel>("Usuario/SincronizarUsuario", TipoAutorizacao.Usuario, lista);
                if (r.IsError)
                {
                    return false;
                }
                if (r.Result)
                {
                    foreach (var u in lista)
                    {
                        u.Sincronizado = true;
                        DbConnection.Salvar(u);
                    }
                    // Observers get the whole batch through UpdateList rather than one UpdateItem
                    // per user.
                    this.NotificarObservadores(lista);
                    return true;
                }
                return false;
            }
            catch (Exception error)
            {
                GravaErro(this, "Sincronizar", error);
                return false;
            }
            finally
            {
                // Reset in finally so every exit, including the early offline and empty returns,
                // clears the flag for the next run.
                AtualizandoStatus = false;
            }
        }

        public async Task<bool> SincronizarUsuario(long usuarioId)
        {
            try
            {
                var isOnline = await UnitOfWork.IsOnline();
                if (!isOnline)
                { throw new Exception("SemInternet"); }

                // Pending local edits are pushed first, so the server copy saved next already
                // contains them; if pushing fails, the cached row is not overwritten.
                if (!await Sincronizar())
                {
                    return false;
                }
                var r = await GetApiReturn<ReturnModel<UsuarioMobileModel>>("Usuario/ObterMobile", TipoAutorizacao.Usuario, usuarioId);
                if (r.IsError)
                {
                    var er = new Exception(r.Message);
                    GravaErro(this, "SincronizarUsuario", er);
                    throw er;
                }
                // Marked as synchronized so the next Sincronizar does not send the server's own
                // copy back.
                r.Entity.Sincronizado = true;
                DbConnection.Salvar(r.Entity);
                NotificarObservadores(r.Entity);

                return true;
            }
            catch (Exception error)
            {
                GravaErro(this, "SincronizarUsuario", error);
                return false;
            }
        }

        /// <summary>
        /// Background refresh of the own profile: offline returns quietly, and a second offline
        /// check inside the try is logged. The stored profile and its fields are replaced and
        /// profile observers notified only when the server's DataAtualizacao differs from the
        /// cached one or nothing is cached.
        /// </summary>
        public async Task SincronizarPerfil()
        {
            var isOnline = await UnitOfWork.IsOnline();
            if (!isOnline)
            {
                return;
            }

            try
            {
                var isOnline2 = await UnitOfWork.IsOnline();
                if (!isOnline2)
                { throw new Exception("SemInternet"); }

                var r = await GetApiReturn<ReturnModel<UsuarioPerfilModel>>("Usuario/ObterPerfil", TipoAutorizacao.Usuario);
                if (r.IsError)
                {
                    return;
                }
                var oldPerfil = DbConnection.ObterPrimeiro<UsuarioPerfilModel>();
                // Equal DataAtualizacao values mean the profile is unchanged, so nothing is
                // rewritten and nobody is notified.
                if (oldPerfil == null || oldPerfil.DataAtualizacao != r.Entity.DataAtualizacao)
                {
                    DbConnection.RemoverTodos<UsuarioPerfilModel>();
                    DbConnection.RemoverTodos<CampoAdicionalUsuarioModel>();
                    DbConnection.Salvar(r.Entity);
                    DbConnection.SalvarLista(r.Entity.CamposAdicionais);
                    NotificarObservadores(r.Entity);
                }
            }
            catch (Exception error)
            {
                GravaErro(this, "SincronizarPerfil", error);
            }
        }
    }
}
