/*
 * Keeps a local SQLite copy of the user's favorite records in step with a remote API and passes
 * every change to registered observers. Adicionar and Remover require connectivity, post to the
 * API, and then save the returned or soft-deleted record locally before notifying. Sincronizar
 * pulls the records changed since the newest local update date and saves the new or changed ones.
 * All instances share one static observer list behind one lock, and any observer whose callback
 * throws is dropped from it.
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
	public class FavoritoMobileService : BaseMobileService
	{
        public FavoritoMobileService(IUnitOfWork sqLite) : base(sqLite)
        {
            // Called in the constructor, so the favorite table is set up before any method of this
            // instance reads or writes it.
            TableCreate(typeof(UsuarioFavoritoModel), false);
        }

        public UsuarioFavoritoModel Obter(long id)
        {
            return DbConnection.Obter<UsuarioFavoritoModel>(p => p.UsuarioFavoritoId == id);
        } 

        public async Task<bool> Adicionar(long usuarioId)
        {
            // The offline check sits outside the try, so the "SemInternet" exception reaches the
            // caller without passing through GravaErro.
            if (!await UnitOfWork.IsOnline())
                throw new Exception("SemInternet");

            try
            {
                var request = new ParameterIdModel(usuarioId);

                var result = await PostApiReturn<ReturnModel<UsuarioFavoritoModel>>("Favorito/Adicionar", TipoAutorizacao.Usuario, request);

                // An API-side error becomes an exception, so it is logged and rethrown below and
                // nothing is saved locally.
                if (result.IsError)
                    throw new Exception(result.Message);

                DbConnection.Salvar(result.Entity);

                NotificarObservadores(result.Entity);

                return true;
            }
            catch (Exception ex)
            {
                GravaErro(this, "Adicionar", ex);
                // Rethrowing after logging means the method either returns true or throws; it
                // never returns false.
                throw;
            }
        }

        public async Task<bool> Remover(long id)
        {
            if (!await UnitOfWork.IsOnline())
                throw new Exception("SemInternet");

            try
            {
                var request = new ParameterIdModel(id);

                var result = await PostApiReturn<ReturnBooleanModel>("Favorito/Remover", TipoAutorizacao.Usuario, request);

                if (result.IsError)
                    throw new Exception(result.Message);

                // If no local row has this id, the call still counts as a success. Otherwise the
                // row is marked Apagado and saved rather than deleted, so Listar hides it while
                // its data stays.
                var oldItem = DbConnection.Obter<UsuarioFavoritoModel>(id);
                if (oldItem != null)
                {
                    oldItem.Apagado = true;
                    DbConnection.Salvar(oldItem);
                    NotificarObservadores(oldItem);
                }

                return true;
            }
            catch (Exception ex)
            {
                GravaErro(this, "Remover", ex);
                throw;
            }
        }

        public async Task<List<UsuarioFavoritoModel>> Listar()
        {
            // Nothing here is awaited, so the work runs synchronously and the returned task is
            // already complete.
            return DbConnection.Listar<UsuarioFavoritoModel>( p => !p.Apagado).OrderBy(p => p.Nome).ToList();
        }

        #region Sincronizar

        public async Task Sincronizar(bool notificar = true)
        {
            if (!await UnitOfWork.IsOnline())
                return;

            try
            {
                // The newest DataAtualizacao among all local rows, including those marked Apagado,
                // becomes the date sent to the API. With an empty table the date stays null.
                var ultimo = DbConnection.Listar<UsuarioFavoritoModel>("SELECT * FROM UsuarioFavoritoModel ORDER BY DataAtualizacao DESC LIMIT 1").FirstOrDefault();

                var request = new ParameterDateModel(null);
                if (ultimo != null)
                    request.Date = ultimo.DataAtualizacao;

                var result = await PostApiReturn<ReturnListModel<UsuarioFavoritoModel>>("Favorito/Listar", TipoAutorizacao.Usuario, request);

                // Unlike Adicionar, an API error here returns silently and observers are not
                // notified.
                if (result.IsError)
                    return;

                foreach (var model in result.List)
                {
                    var oldItem = DbConnection.Obter<UsuarioFavoritoModel>(model.Id);

                    if (oldItem == null)
                        DbConnection.Salvar(model);
                    else
                    {
                        // A received record whose DataAtualizacao equals the local one is skipped.
                        // Any different date, earlier or later, overwrites the local row.
                        if (oldItem.DataAtualizacao != model.DataAtualizacao)
                            DbConnection.Salvar(model);
                    }
                }

                // Observers receive the whole received list, including the records skipped above
                // as unchanged.
                if (notificar)
                    NotificarObservadores(result.List);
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
                // Syncs without notifying, then notifies only for local rows updated after the
                // given date. If the remote sync returned early because the device is offline,
                // local rows are still queried and sent.
                await Sincronizar(false);

                var lista = DbConnection.Listar<UsuarioFavoritoModel>("SELECT * FROM UsuarioFavoritoModel WHERE DataAtualizacao > ?", dataAtualizacao);

                if (lista.Any())
                    NotificarObservadores(lista.ToList());
            }
            catch (Exception ex)
            {
                GravaErro(this, "Sincronizar Local", ex);
            }
        }

        #endregion

        #region Observers

        /// <summary>
        /// Being static, the list is shared by every FavoritoMobileService instance, so one
        /// registration hears changes made by any of them.
        /// </summary>
        private static readonly IList<IUsuarioFavoritobserver> Observadores = new List<IUsuarioFavoritobserver>();
        private static readonly object Lock = new object();

        public static void RegistrarObservador(IUsuarioFavoritobserver o)
        {
            lock (Lock)
            {
                // The Contains check prevents duplicate registration, so each observer gets each
                // notification once.
                if (!Observadores.Contains(o))
                    Observadores.Add(o);
            }
        }

        public static void RemoverObservador(IUsuarioFavoritobserver o)
        {
            lock (Lock)
            {
                if (Observadores.Contains(o))
                    Observadores.Remove(o);
            }
        }

        internal void NotificarObservadores(UsuarioFavoritoModel model)
        {
            lock (Lock)
            {
                // Iterating a copy lets a failing observer be removed inside the loop. The
                // callbacks run while the lock is held.
                foreach (var observador in Observadores.ToList())
                {
                    try
                    {
                        observador.UpdateItem(model);
                    }
                    catch
                    {
                        Observadores.Remove(observador);
                    }
                }
            }
        }

        internal void NotificarObservadores(IList<UsuarioFavoritoModel> lista)
        {
            lock (Lock)
            {
                foreach (var observador in Observadores.ToList())
                {
                    try
                    {
                        // A failing observer is pruned here the same way as in the single-item
                        // overload.
                        observador.UpdateList(lista);
                    }
                    catch
                    {
                        Observadores.Remove(observador);
                    }
                }
            }
        }

        #endregion
	}
}
