/*
 * Manages the current user's list of blocked users, kept in a local SQLite table and synchronized
 * with the API. Blocking and unblocking only work online: each calls the API, updates the local
 * row and then pushes the changed record to registered observers. Listing reads only the local
 * table. Synchronization pulls records newer than the latest local DataAtualizacao and notifies
 * with the returned list. The observer list is static, so it is shared by every instance, and all
 * access to it goes through one lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Weldelia.Models;
using Weldelia.Models.Base;
using Weldelia.Models.Usuario;
using Weldelia.Mobile.MobileServices.Base;
using Weldelia.Mobile.MobileServices.Interfaces;

namespace Weldelia.Mobile.MobileServices
{
    public class BloqueioMobileService : BaseMobileService
    {
        /// <summary>
        /// Because this list is static, an observer registered once is notified by every instance
        /// of the service.
        /// </summary>
        private static readonly IList<IUsuarioBloqueioObserver> Observadores = new List<IUsuarioBloqueioObserver>();
        private static readonly object Lock = new object();

        public BloqueioMobileService(IUnitOfWork sqLite)
            : base(sqLite)
        {
            TableCreate(typeof(UsuarioBloqueioModel), false);
        }

        public async Task<bool> Bloquear(long usuarioId)
        {
            if (!await UnitOfWork.IsOnline())
            {
                // This exception is thrown before the try block, so it is not logged, and callers
                // can recognise the offline case by its message.
                throw new Exception("SemInternet");
            }

            try
            {
                var parameter = new ParameterIdModel(usuarioId);
                var retorno = await PostApiReturn<ReturnModel<UsuarioBloqueioModel>>("Bloqueio/Bloquear", TipoAutorizacao.JwtUsuario, parameter);
                // An API error becomes an exception that is logged and rethrown before the local
                // table or observers are touched, so this method either returns true or throws.
                if (retorno.IsError) { throw new Exception(retorno.Message); }
                DbConnection.Salvar(retorno.Entity);
                NotificarObservadores(retorno.Entity);
                return true;
            }
            catch (Exception ex)
            {
                GravaErro(this, "Bloquear", ex);
                throw;
            }
        }

        public async Task<bool> Desbloquear(long id)
        {
            if (!await UnitOfWork.IsOnline())
            {
                throw new Exception("SemInternet");
            }

            try
            {
                var parameter = new ParameterIdModel(id);
                var retorno = await PostApiReturn<ReturnBooleanModel>("Bloqueio/Desbloquear", TipoAutorizacao.JwtUsuario, parameter);
                if (retorno.IsError) { throw new Exception(retorno.Message); }
                // The same id is sent to the API and used as the local primary key. The row is
                // soft-deleted through Apagado so that Listar hides it, and observers are notified
                // only when the row was cached locally.
                var bloqueio = DbConnection.Obter<UsuarioBloqueioModel>(id);
                if (bloqueio != null)
                {
                    bloqueio.Apagado = true;
                    DbConnection.Salvar(bloqueio);
                    NotificarObservadores(bloqueio);
                }
                return true;
            }
            catch (Exception ex)
            {
                GravaErro(this, "Desbloquear", ex);
                throw;
            }
        }

        public async Task<List<UsuarioBloqueioModel>> Listar()
        {
            // Nothing is awaited here, so the list is built synchronously. Soft-deleted rows are
            // excluded and the rest are ordered by Nome.
            return DbConnection.Listar<UsuarioBloqueioModel>(p => !p.Apagado)
                               .OrderBy(p => p.Nome)
                               .ToList();
        }

        public async Task Sincronizar(bool notificar = true)
        {
            if (!await UnitOfWork.IsOnline()) { return; }

            try
            {
                // The newest local DataAtualizacao is used as the sync watermark. An empty table
                // sends a null date.
                var ultimo = DbConnection.Listar<UsuarioBloqueioModel>("SELECT * FROM UsuarioBloqueioModel ORDER BY DataAtualizacao DESC LIMIT 1").FirstOrDefault();
                var ultimaData = new ParameterDateModel(null);
                if (ultimo != null)
                {
                    ultimaData.Date = ultimo.DataAtualizacao;
                }
                var retorno = await PostApiReturn<ReturnListModel<UsuarioBloqueioModel>>("Bloqueio/Listar", TipoAutorizacao.JwtUsuario, ultimaData);
                // API errors end the sync quietly, without logging or notifying anyone.
                if (retorno.IsError) { return; }
                foreach (var atualizado in retorno.List)
                {
                    var item = DbConnection.Obter<UsuarioBloqueioModel>(atualizado.Id);
                    // New rows are saved. Existing rows are overwritten only when their
                    // DataAtualizacao changed.
                    if (item == null) { DbConnection.Salvar(atualizado); }
                    else {
                       if (item.DataAtualizacao != atualizado.DataAtualizacao)
                       {
                            DbConnection.Salvar(atualizado);
                       }
                    }
                }
                // Observers receive the whole returned list, including rows that were not
                // rewritten.
                if (notificar) { NotificarObservadores(retorno.List); }
            }
            catch (Exception ex)
            {
                GravaErro(this, "Sincronizar", ex);
            }
        }

        public async Task Sincronizar(DateTime dataAtualizacao)
        {
            try
            {
                // Syncs without notifying, then notifies only with local rows strictly newer than
                // the given date. For example, if the caller passes the time of its last refresh,
                // rows stamped exactly at that time are left out, and an empty result sends no
                // notification.
                await Sincronizar(false);
                var lista = DbConnection.Listar<UsuarioBloqueioModel>("SELECT * FROM UsuarioBloqueioModel WHERE DataAtualizacao > ?", dataAtualizacao);
                if (lista.Any())
                {
                    NotificarObservadores(lista.ToList());
                }
            }
            catch (Exception ex)
            {
                GravaErro(this, "Sincronizar Local", ex);
            }
        }

        public static void RegistrarObservador(IUsuarioBloqueioObserver o)
        {
            lock (Lock)
            {
                // Registering the same observer twice has no effect.
                if (!Observadores.Contains(o)) { Observadores.Add(o); }
            }
        }

        public static void RemoverObservador(IUsuarioBloqueioObserver o)
        {
            lock (Lock)
            {
                if (Observadores.Contains(o)) { Observadores.Remove(o); }
            }
        }

        internal void NotificarObservadores(UsuarioBloqueioModel model)
        {
            lock (Lock)
            {
                // Iterating over a copy lets an observer whose callback throws be removed inside
                // the loop. Such an observer stays removed and must register again.
                foreach (var item in Observadores.ToList())
                {
                    try
                    {
                        item.UpdateItem(model);
                    }
                    catch { Observadores.Remove(item); }
                }
            }
        }

        internal void NotificarObservadores(IList<UsuarioBloqueioModel> lista)
        {
            lock (Lock)
            {
                foreach (var item in Observadores.ToList())
                {
                    try
                    {
                        item.UpdateList(lista);
                    }
                    catch { Observadores.Remove(item); }
                }
            }
        }
    }
}
