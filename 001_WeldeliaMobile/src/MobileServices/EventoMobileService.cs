/*
 * Keeps a local SQLite copy of events, their comments and each user's attendance status in step
 * with the server API, and tells registered observers when that data changes. Reads come from the
 * local tables; the Sincronizar methods pull only rows newer than the latest stored
 * DataAtualizacao and save those that are new or changed. Writes of comments go to the server
 * first, and local rows change only after it confirms. Status edits are saved locally and flagged
 * rows are pushed later. Observers live in one static list shared by every instance, and all
 * notifications go through it under a single lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Weldelia.Mobile.MobileServices.Base;
using Weldelia.Models;
using Weldelia.Models.Base;
using Weldelia.Models.Evento;
using Weldelia.Mobile.MobileServices.Interfaces;

namespace Weldelia.Mobile.MobileServices
{
    public class EventoMobileService : BaseMobileService
    {
        /// <summary>
        /// The three tables are created here, before any method can query or save them.
        /// </summary>
        public EventoMobileService(IUnitOfWork sqLite) : base(sqLite)
        {
            TableCreate(typeof(EventoMobileModel));
            TableCreate(typeof(EventoComentarioModel));
            TableCreate(typeof(EventoUsuarioModel));
        }

        #region Obter
        /// <summary>
        /// Attaches the current user's status to the event, so callers always receive MeuStatus
        /// filled, even when the user has never answered.
        /// </summary>
        public EventoMobileModel ObterEvento(long eventoId)
        {
            var evento = DbConnection.Obter<EventoMobileModel>(p => p.Id == eventoId);
            evento.MeuStatus = ObterStatus(eventoId);
            return evento;
        }

        /// <summary>
        /// Looks the status up by the pair (user id, event id). When no row exists, it inserts a
        /// placeholder and returns it. The placeholder is marked Apagado and Sincronizado, with
        /// both dates one day in the past. Because it is already Sincronizado, the push in
        /// AtualizarStatus() skips it.
        /// </summary>
        public EventoUsuarioModel ObterStatus(long eventoId)
        {
            var status = DbConnection.Obter<EventoUsuarioModel>(p => p.Id == Sessao.UserId && p.EventoId == eventoId);
            if (status == null)
            {
                var data = DateTime.UtcNow.AddDays(-1);
                status = new EventoUsuarioModel
                {
                    Id = Sessao.UserId,
                    EventoId = eventoId,
                    DataCriacao = data,
                    DataAtualizacao = data,
                    Sincronizado = true,
                    Apagado = true
                };
                DbConnection.Inserir(status);
            }
            return status;
        }
        #endregion Obter

        #region Comentarios (CRUD)

        /// <summary>
        /// Returns false with no local change when offline, when the API reports an error, or when
        /// the server answers false. Only a confirmed removal touches the database.
        /// </summary>
        public async Task<bool> RemoverComentario(EventoComentarioModel model)
        {
            if (!await UnitOfWork.IsOnline())
                return false;

            try
            {
                var modelId = new ParameterIdModel(model.Id);
                var response = await PostApiReturn<ReturnBooleanModel>("Evento/RemoverComentario", TipoAutorizacao.Token, modelId);
                if (response.IsError)
                    return false;

                if (response.Result)
                {
                    // The comment is soft-deleted by setting Apagado, not deleted from the table.
                    // ListarComentarios filters on Apagado, so the row disappears from pages.
                    var modelRemover = DbConnection.Obter<EventoComentarioModel>(model.Id);
                    if (modelRemover != null)
                    {
                        modelRemover.Apagado = true;
                        DbConnection.Salvar(modelRemover);
                    }

                    var eventoModel = DbConnection.Obter<EventoMobileModel>(model.EventoId);
                    if (eventoModel != null)
                    {
                        eventoModel.TotalComentarios--;
                        DbConnection.Salvar(eventoModel);
                    }
                    // Observers are notified with the event row even when it was not found
                    // locally.
                    NotificarObservadores(eventoModel);
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                GravaErro(this, "RemoverComentario", e);
                return false;
            }
        }

        /// <summary>
        /// The new comment is not inserted locally here. After the server confirms it, the awaited
        /// SincronizarComentarios pulls it into the table together with any other new comments.
        /// </summary>
        public async Task<bool> EnviarComentario(long eventoId, string texto)
        {
            if (!await UnitOfWork.IsOnline())
                return false;

            try
            {
                var model = new EventoComentarioModel();
                model.EventoId = eventoId;
                model.UsuarioId = Sessao.UserId;
                model.Texto = texto;

                var response = await PostApiReturn<ReturnBooleanModel>("Evento/EnviarComentario", TipoAutorizacao.Token, model);
                if (response.IsError)
                    return false;

                if (response.Result)
                {
                    var eventoModel = DbConnection.Obter<EventoMobileModel>(eventoId);
                    if (eventoModel != null)
                    {
                        eventoModel.TotalComentarios++;
                        DbConnection.Salvar(eventoModel);
                    }
                    NotificarObservadores(eventoModel);
                    await SincronizarComentarios(eventoModel.Id);
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                GravaErro(this, "EnviarComentario", e);
                return false;
            }
        }

        #endregion Comentarios (CRUD)

        #region Status (CRUD)

        /// <summary>
        /// Applies the user's edited status (evento.MeuStatus) to the stored row, adjusts the
        /// event's guest total, saves both and then pushes pending statuses in the background. The
        /// stored row must already exist, which ObterEvento/ObterStatus ensure.
        /// </summary>
        public void AtualizarStatus(EventoMobileModel evento)
        {
            try
            {
                var itemBanco = DbConnection.Obter<EventoUsuarioModel>(p => p.Id == evento.MeuStatus.Id && p.EventoId == evento.MeuStatus.EventoId);
                // The previous guest count and the local key are read before CopiarPropriedades
                // overwrites the row. IdInterno is restored afterwards so the row keeps its own
                // local identity.
                var convidadosAnteriores = itemBanco.Convidados;
                var id = itemBanco.IdInterno;
                CopiarPropriedades(evento.MeuStatus, itemBanco);
                itemBanco.IdInterno = id;

                // When the status stays active, the new guest count is added. When it is now
                // deleted, the previous count is subtracted. Example: with a total of 10 and a new
                // count of 2, the total becomes 12. With a total of 10, deletion and a previous
                // count of 3, it becomes 7.
                if (!itemBanco.Apagado)
                    evento.TotalConvidados = (evento.TotalConvidados ?? 0) + (evento.MeuStatus.Convidados ?? 0);
                else
                    evento.TotalConvidados = (evento.TotalConvidados ?? 0) - (convidadosAnteriores ?? 0);

                // Moving DataAtualizacao forward by one second gives the event a newer timestamp
                // than before, which the DataAtualizacao queries in Sincronizar(DateTime) compare
                // against.
                evento.DataAtualizacao = evento.DataAtualizacao.AddSeconds(1);
                DbConnection.Salvar(evento);
                DbConnection.Salvar(itemBanco);
                NotificarObservadores(evento);

                // The push runs without being awaited. Failures are logged inside it, and the row
                // stays unsynchronized for a later attempt.
                Task.Factory.StartNew(() => AtualizarStatus());
            }
            catch (Exception e)
            {
                GravaErro(this, "AtualizarStatus", e);
            }
        }

        /// <summary>
        /// Sends every status row with Sincronizado == false in one request and marks them
        /// synchronized only when the server answers true. It returns true when there was nothing
        /// to send or the push succeeded. It returns false when offline, on an API error or on
        /// rejection. SincronizarUsuarios uses this result as a gate.
        /// </summary>
        private async Task<bool> AtualizarStatus()
        {
            if (!await UnitOfWork.IsOnline())
                return false;

            try
            {
                var listaAlterada = DbConnection.Listar<EventoUsuarioModel>(p => p.Sincronizado == false);
                if (!listaAlterada.Any())
                    return true;

                var response = await PostApiReturn<ReturnBooleanModel>("Evento/AtualizarStatus", TipoAutorizacao.Token, listaAlterada);
                if (response.IsError)
                    return false;

                if (response.Result)
                {
                    foreach (var item in listaAlterada)
                        item.Sincronizado = true;
                    DbConnection.SalvarLista(listaAlterada);
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                GravaErro(this, "AtualizarStatus", e);
                return false;
            }
        }
        #endregion Status (CRUD)

        #region Listagem

        /// <summary>
        /// Returns events that are not deleted and dated no earlier than one hour ago, ordered by
        /// date.
        /// </summary>
        public async Task<List<EventoMobileModel>> Listar(bool sincronizar = true)
        {
            var dataVisualizacao = DateTime.UtcNow.AddHours(-1);
            var lista = DbConnection.Listar<EventoMobileModel>(p => p.Apagado == false && p.Data >= dataVisualizacao).OrderBy(p => p.Data).ToList();

            if (sincronizar)
            {
                // When the local table yields nothing, the sync is awaited and the query repeated,
                // so a first launch still shows data. Otherwise the cached list is returned at
                // once.
                if (!lista.Any())
                {
                    await Sincronizar();
                    lista = DbConnection.Listar<EventoMobileModel>(p => p.Apagado == false && p.Data >= dataVisualizacao).OrderBy(p => p.Data).ToList();
                }
                else 
                    await Task.Factory.StartNew(() => Sincronizar());
            }

            return lista.ToList();
        }

        /// <summary>
        /// Pages newest-first with Skip/Take, then reverses the page to oldest-first for display.
        /// Example: with 25 comments, start 0 and page size 20, the newest 20 come back, listed
        /// from oldest to newest.
        /// </summary>
        public async Task<List<EventoComentarioModel>> ListarComentarios(long eventoId, int registroInicial, int totalPorPagina)
        {
            var lista = DbConnection.Listar<EventoComentarioModel>(p => p.Apagado == false && p.EventoId == eventoId).OrderByDescending(p => p.DataCriacao).Skip(registroInicial).Take(totalPorPagina).ToList();
            // An empty page triggers an awaited sync without notification, and the query is
            // repeated. A short page (fewer rows than totalPorPagina) returns immediately and
            // starts a background sync.
            if (!lista.Any())
            {
                await SincronizarComentarios(eventoId, false);
                lista = DbConnection.Listar<EventoComentarioModel>(p => p.Apagado == false && p.EventoId == eventoId).OrderByDescending(p => p.DataCriacao).Skip(registroInicial).Take(totalPorPagina).ToList();
            }
            else
            {
                if (lista.Count < totalPorPagina)
                    Task.Factory.StartNew(() => SincronizarComentarios(eventoId));
            }
            return lista.OrderBy(p => p.DataCriacao).ToList();
        }

        /// <summary>
        /// Users are always refreshed from the server first, and failures there still fall through
        /// to the local query. Only rows with Usuario set and not deleted are listed, which
        /// excludes placeholders created by ObterStatus unless Usuario is filled.
        /// </summary>
        public async Task<List<EventoUsuarioModel>> ListarUsuarios(long eventoId, int registroInicial, int totalPorPagina)
        {
            await SincronizarUsuarios(eventoId, false);
            var lista = DbConnection.Listar<EventoUsuarioModel>(p => p.Apagado == false && p.EventoId == eventoId && p.Usuario != null).Skip(registroInicial).Take(totalPorPagina).OrderBy(p => p.DataAtualizacao).ToList();
            return lista;
        }

        #endregion

        #region Sincronizar
        public async Task Sincronizar(bool notificar = true)
        {
            if (!await UnitOfWork.IsOnline())
                return;

            try
            {
                // The cursor is the newest DataAtualizacao across all stored events, deleted ones
                // included. With an empty table, the request is sent with the model's default
                // Date.
                var ultimoItem = DbConnection.Listar<EventoMobileModel>("SELECT * FROM EventoMobileModel ORDER BY DataAtualizacao DESC LIMIT 1").FirstOrDefault();
                var model = new ParameterDateModel();

                if (ultimoItem != null)
                    model.Date = ultimoItem.DataAtualizacao;

                var response = await PostApiReturn<ReturnListModel<EventoMobileModel>>("Evento/Listar", TipoAutorizacao.Token, model);
                if (response.IsError)
                    return;

                // A row is written when it is unknown locally or its DataAtualizacao differs.
                // Identical timestamps are skipped.
                foreach (var item in response.List)
                {
                    var itemBanco = DbConnection.Obter<EventoMobileModel>(item.Id);
                    if (itemBanco == null)
                        DbConnection.Salvar(item);
                    else if (itemBanco.DataAtualizacao != item.DataAtualizacao)
                        DbConnection.Salvar(item);
                }
                if (notificar)
                    NotificarObservadores(response.List);
            }
            catch (Exception e)
            {
                GravaErro(this, "Sincronizar", e);
            }
        }

        /// <summary>
        /// Runs a silent sync and then notifies observers once with every local event updated after
        /// the given date. This covers both rows that arrived from the server and rows changed
        /// locally.
        /// </summary>
        public async Task Sincronizar(DateTime dataAtualizacao)
        {
            try
            {
                await Sincronizar(false);
                var response = DbConnection.Listar<EventoMobileModel>("SELECT * FROM EventoMobileModel WHERE DataAtualizacao > ?", dataAtualizacao);
                if (response.Any())
                    NotificarObservadores(response.ToList());
            }
            catch (Exception e)
            {
                GravaErro(this, "Sincronizar Local", e);
            }
        }

        /// <summary>
        /// Uses a per-event cursor: the newest comment DataAtualizacao for that event. An empty
        /// server answer returns early, so no notification is sent and no event sync is started.
        /// </summary>
        public async Task SincronizarComentarios(long eventoId, bool notificar = true)
        {
            if (!await UnitOfWork.IsOnline())
                return;

            try
            {
                var ultimoItem = DbConnection.Listar<EventoComentarioModel>("SELECT * FROM EventoComentarioModel WHERE EventoId = ? ORDER BY DataAtualizacao DESC LIMIT 1", eventoId).FirstOrDefault();
                var model = new ParameterIdDateModel(eventoId);

                if (ultimoItem != null)
                    model.Date = ultimoItem.DataAtualizacao;

                var response = await PostApiReturn<ReturnListModel<EventoComentarioModel>>("Evento/ListarUltimosComentarios", TipoAutorizacao.Token, model);
                if (response.IsError || !response.List.Any())
                    return;

                foreach (var item in response.List)
                {
                    var itemBanco = DbConnection.Obter<EventoComentarioModel>(item.Id);
                    if (itemBanco == null)
                        DbConnection.Salvar(item);
                    else if (itemBanco.DataAtualizacao != item.DataAtualizacao)
                        DbConnection.Salvar(item);
                }
                if (notificar)
                    NotificarObservadores(response.List);

                // After new comments are stored, an unawaited event sync is started.
                Task.Factory.StartNew(() => Sincronizar());
            }
            catch (Exception e)
            {
                GravaErro(this, "SincronizarComentarios", e);
            }
        }

        /// <summary>
        /// Pending status edits are pushed first. If that push fails, the method stops before
        /// pulling server rows, because the saves below would overwrite unsent local edits.
        /// </summary>
        public async Task SincronizarUsuarios(long eventoId, bool notificar = true)
        {
            if (!await UnitOfWork.IsOnline())
                return;

            try
            {
                if (!await AtualizarStatus())
                    return;

                var ultimoItem = DbConnection.Listar<EventoUsuarioModel>("SELECT * FROM EventoUsuarioModel WHERE EventoId = ? AND Usuario IS NOT NULL ORDER BY DataAtualizacao DESC LIMIT 1", eventoId).FirstOrDefault();
                var model = new ParameterIdDateModel(eventoId);

                if (ultimoItem != null)
                    model.Date = ultimoItem.DataAtualizacao;

                var response = await PostApiReturn<ReturnListModel<EventoUsuarioModel>>("Evento/ListarUltimosUsuarios", TipoAutorizacao.Token, model);
                if (response.IsError || !response.List.Any())
                    return;

                foreach (var item in response.List)
                {
                    // Rows coming from the server are marked synchronized, so AtualizarStatus()
                    // does not send them back.
                    item.Sincronizado = true;
                    // Rows are matched by the pair (event id, user id). An existing row lends its
                    // IdInterno to the incoming one, so Salvar updates that row instead of adding
                    // a second one.
                    var itemBanco = DbConnection.Obter<EventoUsuarioModel>(u => u.EventoId == item.EventoId && u.Id == item.Id);
                    if (itemBanco == null)
                        DbConnection.Inserir(item);
                    else
                    {
                        item.IdInterno = itemBanco.IdInterno;
                        DbConnection.Salvar(item);
                    }
                }

                if (notificar)
                    NotificarObservadores(response.List);

                Task.Factory.StartNew(() => Sincronizar());
            }
            catch (Exception e)
            {
                GravaErro(this, "SincronizarUsuarios", e);
            }
        }
        #endregion Sincronizar

        #region Observadores

        /// <summary>
        /// Static, so every service instance notifies the same observers. Lock guards every read
        /// and change of the list.
        /// </summary>
        private static readonly IList<IEventoObserver> Observadores = new List<IEventoObserver>();
        private static readonly object Lock = new object();

        /// <summary>
        /// Any observer of the same concrete type is removed first, so at most one observer per
        /// type stays registered. A newly created screen replaces the previous instance of its
        /// type.
        /// </summary>
        public static void RegistrarObservador(IEventoObserver o)
        {
            lock (Lock)
            {
                foreach (var item in Observadores.Where(p => p.GetType() == o.GetType()).ToList())
                    Observadores.Remove(item);

                if (!Observadores.Contains(o))
                    Observadores.Add(o);
            }
        }

        public static void RemoverObservador(IEventoObserver o)
        {
            lock (Lock)
            {
                if (Observadores.Contains(o))
                    Observadores.Remove(o);
            }
        }

        /// <summary>
        /// Notifications run synchronously on the calling thread, including background sync tasks,
        /// while the lock is held. An exception from one observer is swallowed so the remaining
        /// observers are still called.
        /// </summary>
        internal void NotificarObservadores(EventoMobileModel item)
        {
            lock (Lock)
            {
                foreach (var o in Observadores)
                {
                    try
                    {
                        o.UpdateItem(item);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Same pattern for a list of events. The calls in Sincronizar pass the server's response
        /// list, and Sincronizar(DateTime) passes a list read from the local table.
        /// </summary>
        internal void NotificarObservadores(IList<EventoMobileModel> lista)
        {
            lock (Lock)
            {
                foreach (var o in Observadores)
                {
                    try
                    {
                        o.UpdateList(lista);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Same pattern for comment lists, called from SincronizarComentarios with the rows just
        /// received.
        /// </summary>
        internal void NotificarObservadores(IList<EventoComentarioModel> lista)
        {
            lock (Lock)
            {
                foreach (var o in Observadores)
                {
                    try
                    {
                        o.UpdateList(lista);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Same pattern for event-user lists, called from SincronizarUsuarios with the rows just
        /// received.
        /// </summary>
        internal void NotificarObservadores(IList<EventoUsuarioModel> lista)
        {
            lock (Lock)
            {
                foreach (var o in Observadores)
                {
                    try
                    {
                        o.UpdateList(lista);
                    }
                    catch { }
                }
            }
        }
        #endregion Observadores
    }
}
