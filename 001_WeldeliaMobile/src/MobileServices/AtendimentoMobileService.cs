/*
 * Keeps a local SQLite copy of support requests (AtendimentoMobileModel) and their subjects
 * (AtendimentoAssuntoModel) in step with a remote API, and tells registered observers when data
 * changes. Adicionar, Cancelar and the two sync methods first check connectivity, then call the
 * API, then write the results locally and notify. Obter and Listar read the local store. Sync is
 * incremental: the newest DataAtualizacao stored locally is sent, so earlier records need not be
 * fetched again. The observer lists are static and shared by every instance under one lock, and
 * notifications run after a short delay that callers do not await.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices.Base;
using Weldelia.Mobile.MobileServices.Interfaces;
using Weldelia.Models;
using Weldelia.Models.Atendimento;
using Weldelia.Models.Base;
using Weldelia.Models.Configuracao;

namespace Weldelia.Mobile.MobileServices
{
    public class AtendimentoMobileService : BaseMobileService
    {
        #region Construtor

        /// <summary>
        /// Creates both local tables before any query in this class can run against them.
        /// </summary>
        public AtendimentoMobileService(IUnitOfWork sqLite) : base(sqLite)
        {
            //Tabelas
            TableCreate(typeof(AtendimentoMobileModel), false);
            TableCreate(typeof(AtendimentoAssuntoModel), false);
        }

        #endregion

        #region Metodos Locais

        public AtendimentoMobileModel Obter(long id)
        {
            return DbConnection.Obter<AtendimentoMobileModel>(p => p.Id == id);
        }

        /// <summary>
        /// Returns null when offline, when the API reports an error or when an exception is logged.
        /// Otherwise it returns the server's new record, which has already been saved locally.
        /// </summary>
        public async Task<AtendimentoMobileModel> Adicionar(long assuntoId)
        {
            var online = await UnitOfWork.IsOnline();
            if (!online)
            {
                return null;
            }

            try
            {
                var parameterAssuntoIdModel = new ParameterIdModel(assuntoId);
                // The subject name is filled in below from the local subject table. If that
                // subject has not been synced yet, Assunto is left null.
                var categoria = await PostApiReturn<ReturnModel<AtendimentoMobileModel>>("Atendimento/Adicionar", TipoAutorizacao.Usuario, parameterAssuntoIdModel);
                if (categoria.IsError)
                {
                    return null;
                }

                //Pega o assunto do banco de dados para exibir o nome do mesmo
                categoria.Entity.Assunto = DbConnection.Obter<AtendimentoAssuntoModel>(p => p.Id == assuntoId)?.Nome;

                DbConnection.Salvar(categoria.Entity);
                // Sends the single-item notification, so observers can add the new record without
                // reloading the whole list.
                NotificarObservadores(categoria.Entity);
                return categoria.Entity;
            }
            catch (Exception ex)
            {
                GravaErro(this, "Adicionar", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns true once the server accepts the cancellation, even when no local record exists
        /// for this id. The local status changes only if the record is present.
        /// </summary>
        public async Task<bool> Cancelar(long id)
        {
            var online = await UnitOfWork.IsOnline();
            if (!online)
            {
                return false;
            }

            try
            {
                // The cancellation reason sent to the server is the localized text looked up by
                // this resource key.
                var parameter = new ParameterIdStringModel(id, FormatHelper.GetString("AtendimentoCanceladoUsuario"));
                var cancela = await PostApiReturn<ReturnBooleanModel>("Atendimento/Cancelar", TipoAutorizacao.Usuario, parameter);
                if (cancela.IsError)
                {
                    return false;
                }

                var entidade = DbConnection.Obter<AtendimentoMobileModel>(id);
                if (entidade != null)
                {
                    entidade.Status = StatusAtendimento.Cancelado;
                    DbConnection.Salvar(entidade);
                    NotificarObservadores(entidade);
                }

                return true;
            }
            catch (Exception ex)
            {
                GravaErro(this, "Cancelar", ex);
                return false;
            }
        }

        /// <summary>
        /// Fills in the unread-message count by running one query per item through a new
        /// MensagemMobileService built on App.UnitOfWork, not on this instance's UnitOfWork.
        /// </summary>
        private AtendimentoMobileModel Configurar(AtendimentoMobileModel item)
        {
            if (item == null)
            {
                return null;
            }

            item.MensagemNaoLidasTotal = new MensagemMobileService(App.UnitOfWork).ObterMensagensNaoLidas(item.Id);
            return item;
        }

        /// <summary>
        /// Changes the items in place, then returns a new list ordered newest DataCriacao first.
        /// The caller's list keeps its original order.
        /// </summary>
        private List<AtendimentoMobileModel> ListarConfigurado(List<AtendimentoMobileModel> lista)
        {
            foreach (var item in lista)
            {
                Configurar(item);
            }

            return lista.OrderByDescending(p => p.DataCriacao).ToList();
        }

        public List<AtendimentoMobileModel> Listar()
        {
            var result = DbConnection.Listar<AtendimentoMobileModel>().OrderByDescending(p => p.DataCriacao);
            return ListarConfigurado(result.ToList());
        }

        /// <summary>
        /// An empty local table means the caller waits for a sync and then reads again; the result
        /// can still be empty if that sync was offline or failed. A non-empty table is returned at
        /// once and refreshed in the background, and the fresh subjects reach IAssuntoObserver
        /// instances.
        /// </summary>
        public async Task<List<AtendimentoAssuntoModel>> ListarAssuntos()
        {
            var result = DbConnection.Listar<AtendimentoAssuntoModel>().OrderBy(p => p.Nome).ToList();
            if (!result.Any())
            {
                await SincronizarAssuntos();
                result = DbConnection.Listar<AtendimentoAssuntoModel>().OrderBy(p => p.Nome).ToList();
            }
            else
            {
                // StartNew wraps an async method here, so awaiting it finishes once
                // SincronizarAssuntos has returned its task, not when the sync completes.
                await Task.Factory.StartNew(() => SincronizarAssuntos());
            }

            return result;
        }

        public async Task Sincronizar()
        {
            var online = await UnitOfWork.IsOnline();
            if (!online)
            {
                return;
            }

            try
            {
                // The newest DataAtualizacao stored locally is the sync cursor. For example, if
                // the latest stored record is dated T, only T is sent. An empty table sends a null
                // date.
                var ultimo = DbConnection.Listar<AtendimentoMobileModel>("SELECT * FROM AtendimentoMobileModel ORDER BY DataAtualizacao DESC LIMIT 1").FirstOrDefault();

                var parameter = new ParameterDateModel(null);
                if (ultimo != null)
                    parameter.Date = ultimo.DataAtualizacao;

                var lista = await PostApiReturn<ReturnListModel<AtendimentoMobileModel>>("Atendimento/Listar", TipoAutorizacao.Usuario, parameter);
                if (lista.IsError)
                    return;

                // A record is written when it is new, or when its DataAtualizacao differs from the
                // stored one. Equal timestamps are skipped, so unchanged records are not
                // rewritten.
                foreach (var item in lista.List)
                {
                    var itemx = DbConnection.Obter<AtendimentoMobileModel>(item.Id);
                    if (itemx == null)
                    {
                        DbConnection.Salvar(item);
                    }
                    else
                    {
                        if (itemx.DataAtualizacao != item.DataAtualizacao)
                        {
                            DbConnection.Salvar(item);
                        }
                    }
                }

                // Observers receive only the records the server returned in this sync, with unread
                // counts filled in and sorted, not the full local list.
                NotificarObservadores(ListarConfigurado(lista.List));
            }
            catch (Exception ex)
            {
                GravaErro(this, "Sincronizar", ex);
            }
        }

        public async Task SincronizarAssuntos()
        {
            var online = await UnitOfWork.IsOnline();
            if (!online)
            {
                return;
            }

            try
            {
                // Uses the same newest-DataAtualizacao cursor as Sincronizar, applied to the
                // subject table.
                var ultimo = DbConnection.Listar<AtendimentoAssuntoModel>("SELECT * FROM AtendimentoAssuntoModel ORDER BY DataAtualizacao DESC LIMIT 1").FirstOrDefault();

                var parameter = new ParameterDateModel(null);
                if (ultimo != null)
                    parameter.Date = ultimo.DataAtualizacao;

                var lista = await PostApiReturn<ReturnListModel<AtendimentoAssuntoModel>>("Atendimento/ListarAssuntos", TipoAutorizacao.Usuario, parameter);
                if (lista.IsError)
                    return;

                foreach (var item in lista.List)
                {
                    var itemx = DbConnection.Obter<AtendimentoAssuntoModel>(item.Id);
                    if (itemx == null)
                    {
                        DbConnection.Salvar(item);
                    }
                    else
                    {
                        if (itemx.DataAtualizacao != item.DataAtualizacao)
                        {
                            DbConnection.Salvar(item);
                        }
                    }
                }

                // Sends the returned subjects to the subject observers, which is how the
                // background refresh in ListarAssuntos delivers its result.
                NotificarObservadores(lista.List);
            }
            catch (Exception ex)
            {
                GravaErro(this, "Sincronizar", ex);
            }
        }

        #endregion

        #region Metodos de Extensao

        /// <summary>
        /// Static, so every instance of this service notifies the same observers.
        /// </summary>
        private static readonly IList<IAtendimentoObserver> Observadores = new List<IAtendimentoObserver>();
        /// <summary>
        /// Registering the same observer twice has no effect, because Contains is checked under the
        /// lock.
        /// </summary>
        public static void RegistrarObservador(IAtendimentoObserver o)
        {
            lock (Lock)
            {
                if (!Observadores.Contains(o))
                    Observadores.Add(o);
            }
        }

        public static void RemoverObservador(IAtendimentoObserver o)
        {
            lock (Lock)
            {
                if (Observadores.Contains(o))
                    Observadores.Remove(o);
            }
        }

        private static readonly IList<IAssuntoObserver> ObservadoresAssunto = new List<IAssuntoObserver>();
        /// <summary>
        /// One lock guards both observer lists and every notification loop, so registration and
        /// notification never run at the same time.
        /// </summary>
        private static readonly object Lock = new object();

        public static void RegistrarObservador(IAssuntoObserver o)
        {
            lock (Lock)
            {
                if (!ObservadoresAssunto.Contains(o))
                    ObservadoresAssunto.Add(o);
            }
        }

        public static void RemoverObservador(IAssuntoObserver o)
        {
            lock (Lock)
            {
                if (ObservadoresAssunto.Contains(o))
                    ObservadoresAssunto.Remove(o);
            }
        }

        /// <summary>
        /// Being async void, this returns to the caller at the first await, and callers cannot
        /// observe when it finishes. The 100 ms delay runs first, then each observer is called
        /// while the lock is held. An exception from one observer is swallowed, so the others are
        /// still called.
        /// </summary>
        internal async void NotificarObservadores(AtendimentoMobileModel model)
        {
            await Task.Delay(100);
            lock (Lock)
            {
                foreach (var o in Observadores)
                {
                    try
                    {
                        o.UpdateItem(model);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Same delay-and-lock pattern as the single-item overload, but calls UpdateList with the
        /// synced batch.
        /// </summary>
        internal async void NotificarObservadores(IList<AtendimentoMobileModel> lista)
        {
            await Task.Delay(100);
            lock (Lock)
            {
                foreach (var o in Observadores)
                {
                    try
                    {
                        o.UpdateList(lista);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Notifies the subject observers, a separate list from the request observers, using the
        /// same lock.
        /// </summary>
        internal async void NotificarObservadores(IList<AtendimentoAssuntoModel> lista)
        {
            await Task.Delay(100);
            lock (Lock)
            {
                foreach (var o in ObservadoresAssunto)
                {
                    try
                    {
                        o.UpdateList(lista);
                    }
                    catch
                    {
                    }
                }
            }
        }

        #endregion
    }
}
