/*
 * Keeps a local cache of agenda appointments, their guests, attachment links and categories in
 * step with a remote API, and schedules or cancels device reminders as appointments change. Write
 * methods post to the API first and touch local rows only after the server accepts. Read methods
 * answer from the local tables and then refresh from the server: they await the refresh when the
 * cache is empty and run it in the background otherwise. Local changes are reported through
 * NotificarObservadores, which after a short delay hands items to observers held in static lists
 * that every instance shares. Status changes are saved locally with Sincronizado false and
 * uploaded later by the private AtualizarStatus, which SincronizarCompromissos runs before pulling
 * rows newer than its watermark; the static Sincronizando flag makes a second full sync wait for
 * the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Weldelia.Mobile.MobileServices.Interfaces;
using Xamarin.Forms;
using Weldelia.Mobile.MobileModels;
using Weldelia.Models.Agenda;
using Weldelia.Models.Base;
using System.Threading;
using Weldelia.Models;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.MobileServices.Base;
using Newtonsoft.Json;
using Weldelia.Models.Notificacao;

namespace Weldelia.Mobile.MobileServices
{
    /// <summary>
    /// The only state declared here is static, so the sync flag and the observer lists are the same
    /// for every instance created.
    /// </summary>
    public class AgendaMobileService : BaseMobileService
    {
        /// <summary>
        /// Set while SincronizarCompromissos runs; a second caller polls it every 200 ms and gives
        /// up after 10 seconds.
        /// </summary>
        internal static bool Sincronizando { get; set; } = false;

        public AgendaMobileService(IUnitOfWork sqLite) : base(sqLite)
        {
            // The four agenda tables are created when the service is constructed, so the local
            // reads below can run before any sync has happened.
            TableCreate(typeof(CompromissoMobileModel));
            TableCreate(typeof(CompromissoUsuarioMobileModel));
            TableCreate(typeof(CompromissoAnexoMobileModel));
            TableCreate(typeof(CompromissoCategoriaMobileModel));
        }

        public CompromissoMobileModel Obter(long id)
        {
            // Returns null when no local row has that Id; soft-deleted rows are still returned,
            // since the filter checks only Id.
            return DbConnection.Obter<CompromissoMobileModel>(p => p.Id == id);
        }

        /// <summary>
        /// Obter os anexos
        /// </summary>
        public AnexoModel ObterAnexo(long id)
        {
            // Reads the attachment record from the local table that SincronizarAnexos fills; the
            // server is never asked.
            return DbConnection.Obter<AnexoModel>(p => p.Id == id);
        }


        /// <summary>
        /// Obter o convidado
        /// </summary>
        public async Task<CompromissoUsuarioMobileModel> ObterConvidado(long compromissoId, long userId)
        {
            // Local lookup first, ignoring soft-deleted guest rows.
            var obj = DbConnection.Obter<CompromissoUsuarioMobileModel>(p => p.UsuarioId == userId && p.CompromissoId == compromissoId && !p.Apagado);
            if (obj != null)
                return obj;

            // On a miss, pulls the guest list for the appointment from the server without
            // notifying observers, then repeats the same query; the result can still be null if
            // the device is offline or the server has no such guest.
            await SincronizarConvidados(compromissoId, notificar: false);
            obj = DbConnection.Obter<CompromissoUsuarioMobileModel>(p => p.UsuarioId == userId && p.CompromissoId == compromissoId && !p.Apagado);
            return obj;
        }

        /// <summary>
        /// Obter a categoria
        /// </summary>
        public CompromissoCategoriaMobileModel ObterCategoria(long id)
        {
            // Local only; a category absent here is not fetched.
            return DbConnection.Obter<CompromissoCategoriaMobileModel>(p => p.Id == id);
        }

        /// <summary>
        /// Adicionar AgendaModel no controle de agenda
        /// </summary>
        public async Task<CompromissoMobileModel> SalvarCompromisso(CompromissoMobileModel compromisso)
        {
            // Offline returns null at once, because the row that ends up stored is the one the
            // server sends back.
            var isOnline = await UnitOfWork.IsOnline();

            if (!isOnline)
                return null;

            try
            {
                var retorno = await PostApiReturn<ReturnModel<CompromissoMobileModel>>("Agenda/Salvar", TipoAutorizacao.Geral, compromisso);
                if (retorno.IsError)
                    return null;

                // The stored copy is the server's entity, marked Sincronizado so the private
                // AtualizarStatus does not upload it again; SalvarCompromissoLocal then handles
                // its reminder and notifies observers.
                retorno.Entity.Sincronizado = true;
                SalvarCompromissoLocal(retorno.Entity);

                return retorno.Entity;
            }
            catch (Exception ex)
            {
                // Any exception is logged and yields null, so callers cannot tell it apart from
                // being offline or a server error.
                GravaErro(this, "AdicionarCompromisso", ex);
                return null;
            }
        }

        /// <summary>
        /// Salvar local
        /// </summary>
        public void SalvarCompromissoLocal(CompromissoMobileModel compromisso)
        {
            try
            {
                // The stored row is the baseline for deciding whether the reminder must change;
                // null means the row is new, which always takes the reminder branch.
                CompromissoMobileModel objLocal = Obter(compromisso.Id);
                // Reminders are rescheduled only when a field that affects them changes: the start
                // time, Notificar, Periodo, TipoPeriodo or Apagado. Saving a row whose only change
                // is its title keeps the reminder that was already scheduled.
                if (objLocal == null || objLocal.DataHoraInicial != compromisso.DataHoraInicial || objLocal.Notificar != compromisso.Notificar || objLocal.Periodo != compromisso.Periodo || objLocal.TipoPeriodo != compromisso.TipoPeriodo || objLocal.Apagado != compromisso.Apagado)
                {
                    //Se a data inicial ta menor que agora, não notificar
                    if (FormatHelper.GetLocalDate(compromisso.DataHoraInicial) < DateTime.Now)
                        compromisso.Notificar = false;

                    // Notificar has been cleared just above when the start is already past, and
                    // that cleared value is also what DbConnection.Salvar writes below, so a past
                    // appointment stays stored with Notificar false and takes the Cancel branch.
                    var notifica = DependencyService.Get<INoticationService>();
                    if (compromisso.Notificar && !compromisso.Apagado)
                    {
                        // The reminder time is the start converted with GetLocalDate, moved back
                        // by Periodo units. Example: start 15:00 local, TipoPeriodo Horas, Periodo
                        // 2 gives 13:00; Semanas with Periodo 1 gives seven days earlier. A
                        // TipoPeriodo that is not in the switch leaves DateTime.MinValue.
                        DateTime dtNotificar = DateTime.MinValue;
                        switch (compromisso.TipoPeriodo)
                        {
                            case TipoPeriodo.Minutos:
                                dtNotificar = FormatHelper.GetLocalDate(compromisso.DataHoraInicial).AddMinutes(compromisso.Periodo * -1);
                                break;
                            case TipoPeriodo.Horas:
                                dtNotificar = FormatHelper.GetLocalDate(compromisso.DataHoraInicial).AddHours(compromisso.Periodo * -1);
                                break;
                            case TipoPeriodo.Dias:
                                dtNotificar = FormatHelper.GetLocalDate(compromisso.DataHoraInicial).AddDays(compromisso.Periodo * -1);
                                break;
                            case TipoPeriodo.Semanas:
                                // Weeks are turned into days as Periodo * 7, since DateTime has no
                                // AddWeeks.
                                dtNotificar = FormatHelper.GetLocalDate(compromisso.DataHoraInicial).AddDays(compromisso.Periodo * 7 * -1);
                                break;
                        }

                        // The notification Id is the appointment Id narrowed with Convert.ToInt32,
                        // which throws OverflowException for Ids above Int32.MaxValue; that lands
                        // in the catch below, so neither the reminder nor the row is saved. Cancel
                        // uses the same module and narrowed Id, so scheduling and cancelling
                        // address the same reminder. Objeto carries the whole appointment as JSON.
                        notifica.Schedule(new WeldeliaNotificacaoModel
                        {
                            Id = Convert.ToInt32(compromisso.Id),
                            Tipo = TipoNotificacao.Agendado,
                            Modulo = ModuloSistema.Agenda,
                            Titulo = FormatHelper.GetString("Agenda"),
                            Mensagem = string.Format("{0} ({1})", compromisso.Titulo, FormatHelper.FormatarDataSimples(compromisso.DataHoraInicial)),
                            Objeto = JsonConvert.SerializeObject(compromisso),
                            TipoSom = TipoSom.notificacao
                        }, dtNotificar);
                    }
                    else
                        notifica.Cancel(ModuloSistema.Agenda, Convert.ToInt32(compromisso.Id), true);
                }

                // The row is written after the reminder work, whether or not that block ran.
                DbConnection.Salvar(compromisso);

                // The call returns at once; observers are invoked about 100 ms later with this
                // same object.
                NotificarObservadores(compromisso);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a loop such as the one in
                // SincronizarCompromissos moves on to its next item.
                GravaErro(this, "SalvarCompromissoLocal", ex);
            }
        }

        /// <summary>
        /// Adicionar convidados no compromisso
        /// </summary>
        public async Task<bool> AdicionarConvidados(List<CompromissoUsuarioMobileModel> lista)
        {
            // Same online-first pattern as SalvarCompromisso, but success is reported as a bool.
            var isOnline = await UnitOfWork.IsOnline();

            if (!isOnline)
                return false;

            try
            {
                var retorno = await PostApiReturn<ReturnListModel<CompromissoUsuarioMobileModel>>("Agenda/SalvarConvidados", TipoAutorizacao.Geral, lista);
                if (retorno.IsError)
                    return false;

                // The rows saved and sent to observers are the server's returned list, not the
                // argument, so what the server answers, rather than what was sent, ends up in the
                // cache.
                foreach (var obj in retorno.List)
                    DbConnection.Salvar(obj);

                NotificarObservadores(retorno.List);

                return true;
            }
            catch (Exception ex)
            {
                GravaErro(this, "AdicionarCompromisso", ex);
                return false;
            }
        }

        /// <summary>
        /// Adicionar anexos no compromisso
        /// </summary>
        public async Task<bool> AdicionarAnexos(List<CompromissoAnexoMobileModel> lista)
        {
            var isOnline = await UnitOfWork.IsOnline();

            if (!isOnline)
                return false;

            try
            {
                // Mirrors AdicionarConvidados for attachment links.
                var retorno = await PostApiReturn<ReturnListModel<CompromissoAnexoMobileModel>>("Agenda/SalvarAnexos", TipoAutorizacao.Geral, lista);
                if (retorno.IsError)
                    return false;

                foreach (var obj in retorno.List)
                    DbConnection.Salvar(obj);

                NotificarObservadores(retorno.List);

                return true;
            }
            catch (Exception ex)
            {
                GravaErro(this, "AdicionarAnexos", ex);
                return false;
            }
        }

        /// <summary>
        /// Deletar o compromisso
        /// </summary>
        public async Task<bool> RemoverCompromisso(long id)
        {
            var isOnline = await UnitOfWork.IsOnline();

            if (!isOnline)
                return false;

            try
            {
                var p = new ParameterIdModel(id);
                // Only the Id is posted; the local row changes only after the server accepts.
                var retorno = await PostApiReturn<ReturnBooleanModel>("Agenda/Remover", TipoAutorizacao.Geral, p);
                if (retorno.IsError)
                    return false;

                // Deletion is soft: the row stays with Apagado set, which the list queries filter
                // out. A local row that does not exist is not an error.
                var obj = DbConnection.Obter<CompromissoMobileModel>(id);
                if (obj != null)
                {
                    obj.Apagado = true;
                    DbConnection.Salvar(obj);
                    NotificarObservadores(obj);
                }
                // The reminder is cancelled whether or not a local row was found. An Id outside
                // the Int32 range throws here, after the server has already removed the
                // appointment, and the method returns false.
                DependencyService.Get<INoticationService>().Cancel(ModuloSistema.Agenda, Convert.ToInt32(id), true);


                return true;
            }
            catch (Exception ex)
            {
                GravaErro(this, "RemoverCompromisso", ex);
                return false;
            }
        }

        /// <summary>
        /// Remover os convidados
        /// </summary>
        public async Task<bool> RemoverConvidados(List<CompromissoUsuarioMobileModel> lista)
        {
            var isOnline = await UnitOfWork.IsOnline();

            if (!isOnline)
                return false;

            try
            {
                // The server answers with a plain boolean, so the local soft delete is applied to
                // the caller's own objects, which are changed in place.
                var retorno = await PostApiReturn<ReturnBooleanModel>("Agenda/RemoverConvidados", TipoAutorizacao.Geral, lista);
                if (retorno.IsError)
                    return false;

                foreach (var obj in lista)
                {
                    obj.Apagado = true;
                    DbConnection.Salvar(obj);
                }

                NotificarObservadores(lista);


                return true;
            }
            catch (Exception ex)
            {
                GravaErro(this, "RemoverConvidados", ex);
                return false;
            }
        }

        /// <summary>
        /// Remover os anexos
        /// </summary>
        public async Task<bool> RemoverAnexos(List<CompromissoAnexoMobileModel> lista)
        {
            var isOnline = await UnitOfWork.IsOnline();

            if (!isOnline)
                return false;

            try
            {
                // Same as RemoverConvidados: the passed objects get Apagado set in place and are
                // saved.
                var retorno = await PostApiReturn<ReturnBooleanModel>("Agenda/RemoverAnexos", TipoAutorizacao.Geral, lista);
                if (retorno.IsError)
                    return false;

                foreach (var obj in lista)
                {
                    obj.Apagado = true;
                    DbConnection.Salvar(obj);
                }

                NotificarObservadores(lista);


                return true;
            }
            catch (Exception ex)
            {
                GravaErro(this, "RemoverAnexos", ex);
                return false;
            }
        }


        /// <summary>
        /// Atualizar o status de confirmação do compromisso
        /// </summary>
        public void AtualizarStatus(CompromissoMobileModel model, StatusConfirmacaoCompromisso status)
        {
            try
            {
                // A null model is ignored without logging.
                if (model == null)
                    return;

                // Changes go to a fresh instance filled by CopiarPropriedades, so model keeps its
                // old Status, which the two counter checks compare with the new one. Example:
                // Aguardando to Confirmado adds 1 to TotalConfirmados, Confirmado to Recusado
                // subtracts 1, and Confirmado to Confirmado leaves it unchanged.
                var obj = new CompromissoMobileModel();
                CopiarPropriedades(model, obj);

                //Se ta indo confirmar, soma mais 1
                if (model.Status != StatusConfirmacaoCompromisso.Confirmado && status == StatusConfirmacaoCompromisso.Confirmado)
                    obj.TotalConfirmados += 1;

                //Se ta saindo de confirmado, tira 1
                if (model.Status == StatusConfirmacaoCompromisso.Confirmado && status != StatusConfirmacaoCompromisso.Confirmado)
                    obj.TotalConfirmados -= 1;

                obj.Status = status;
                // Sincronizado false queues the row for the private AtualizarStatus, which uploads
                // every unsynced row; DataAtualizacao holds the local UTC time until that upload
                // replaces it with the server's time.
                obj.Sincronizado = false;
                obj.DataAtualizacao = DateTime.UtcNow;
                // Status is not among the fields SalvarCompromissoLocal checks, so the existing
                // reminder is kept; the save still notifies observers.
                SalvarCompromissoLocal(obj);

                // The upload runs as a task that is not awaited; if it cannot send, the row stays
                // pending and SincronizarCompromissos tries again before its pull.
                Task.Factory.StartNew(() => AtualizarStatus());
            }
            catch (Exception ex)
            {
                GravaErro(this, "AtualizarStatus", ex);
            }
        }


        /// <summary>
        /// Configura o compromisso
        /// </summary>
        private CompromissoMobileModel Configurar(CompromissoMobileModel item)
        {
            // Returns the item unchanged; null in gives null out.
            if (item == null)
                return null;

            return item;
        }

        private List<CompromissoMobileModel> ListarConfigurado(List<CompromissoMobileModel> lista)
        {
            foreach (var item in lista)
                Configurar(item);

            // A new list is returned, newest DataCriacao first; the order of the passed list is
            // not changed.
            return lista.OrderByDescending(p => p.DataCriacao).ToList();
        }

        /// <summary>
        /// Lista de todos os próximos compromissos disponíveis
        /// </summary>
        public List<CompromissoMobileModel> ListarProximosCompromissos()
        {
            // Times are compared with UtcNow, and the filter is on DataHoraFinal, so an
            // appointment already under way still counts.
            var now = DateTime.UtcNow;
            // At most ten confirmed, undeleted appointments, earliest start first.
            return DbConnection.Listar<CompromissoMobileModel>(x => !x.Apagado && x.DataHoraFinal >= now && x.Status == StatusConfirmacaoCompromisso.Confirmado).OrderBy(p => p.DataHoraInicial).Take(10).ToList();
        }

        /// <summary>
        /// Lista dos convites aguardando resposta
        /// </summary>
        public List<CompromissoMobileModel> ListarConvites()
        {
            var now = DateTime.UtcNow;
            // Same time window as ListarProximosCompromissos, but for invitations still awaiting
            // an answer and with no limit on the count.
            return DbConnection.Listar<CompromissoMobileModel>(x => !x.Apagado && x.DataHoraFinal >= now && x.Status == StatusConfirmacaoCompromisso.Aguardando).OrderBy(p => p.DataHoraInicial).ToList();
        }

        /// <summary>
        /// Lista dos compromissos recusados
        /// </summary>
        public List<CompromissoMobileModel> ListarRecusados()
        {
            var now = DateTime.UtcNow;
            // Loads every row and filters in memory, unlike the two lists above, which pass the
            // filter to Listar.
            return DbConnection.Listar<CompromissoMobileModel>().Where(x => !x.Apagado && x.DataHoraFinal >= now && x.Status == StatusConfirmacaoCompromisso.Recusado).OrderBy(p => p.DataHoraInicial).ToList();
        }

        /// <summary>
        /// Listar os compromissos locais atualizados após a data informada
        /// </summary>
        public List<CompromissoMobileModel> SincronizarLocal(DateTime data)
        {
            var now = DateTime.UtcNow;
            // DateTime.MinValue means no cutoff: every row ending now or later is returned.
            // Neither branch filters Apagado, so soft-deleted rows are included.
            if (data == DateTime.MinValue)
                return DbConnection.Listar<CompromissoMobileModel>().Where(x => x.DataHoraFinal >= now).OrderBy(p => p.DataHoraInicial).ToList();
            else
                return DbConnection.Listar<CompromissoMobileModel>().Where(x => x.DataHoraFinal >= now && x.DataAtualizacao > data).OrderBy(p => p.DataHoraInicial).ToList();
        }

        /// <summary>
        /// Lista os convidados
        /// </summary>
        public async Task<List<CompromissoUsuarioMobileModel>> ListarConvidados(long compromissoId)
        {
            try
            {
                // Cache first: soft-deleted guests are left out and the rest are sorted by Nome.
                var lista = DbConnection.Listar<CompromissoUsuarioMobileModel>(x => x.CompromissoId == compromissoId && !x.Apagado).OrderBy(p => p.Nome);
                //Se listou vazio, sincroniza
                if (!lista.Any())
                {
                    // An empty cache is filled by awaiting the sync without notification; the
                    // query below then returns the fresh rows directly.
                    await SincronizarConvidados(compromissoId, notificar: false);
                    lista = DbConnection.Listar<CompromissoUsuarioMobileModel>(x => x.CompromissoId == compromissoId && !x.Apagado).OrderBy(p => p.Nome);
                }
                else
                    Task.Factory.StartNew(() => SincronizarConvidados(compromissoId, notificar: true));

                // When the cache already had rows, they are returned at once and a refresh with
                // notificar true runs in the background, so observers receive any changes later;
                // that task is not awaited.
                return lista.ToList();
            }
            catch (Exception ex)
            {
                // Any error yields an empty list, which callers cannot tell apart from an
                // appointment with no guests.
                GravaErro(this, "ListarPessoas", ex);
                return new List<CompromissoUsuarioMobileModel>();
            }
        }

        /// <summary>
        /// Lista os anexos
        /// </summary>
        public async Task<List<CompromissoAnexoMobileModel>> ListarAnexos(long compromissoId)
        {
            try
            {
                // Same cache-first pattern as ListarConvidados, applied to attachment links, with
                // a background refresh that notifies when the cache was not empty.
                var lista = DbConnection.Listar<CompromissoAnexoMobileModel>(x => x.CompromissoId == compromissoId && !x.Apagado).OrderBy(p => p.Nome);
                //Se listou vazio, sincroniza
                if (!lista.Any())
                {
                    await SincronizarAnexos(compromissoId, notificar: false);
                    lista = DbConnection.Listar<CompromissoAnexoMobileModel>(x => x.CompromissoId == compromissoId && !x.Apagado).OrderBy(p => p.Nome);
                }
                else
                    Task.Factory.StartNew(() => SincronizarAnexos(compromissoId, notificar: true));

                return lista.ToList();
            }
            catch (Exception ex)
            {
                GravaErro(this, "ListarAnexos", ex);
                return new List<CompromissoAnexoMobileModel>();
            }
        }

        /// <summary>
        /// Lista dos agendas por mes
        /// </summary>
        public async Task<List<CompromissoMobileModel>> ListarCompromissosPorMes(int ano, int mes)
        {
            try
            {
                // The window runs from midnight on the first of the month to midnight on the first
                // of the next month, and AddMonths rolls mes 12 into January of the following
                // year. Both ends are inclusive, so an item starting exactly at the next month's
                // midnight appears in both months. An invalid mes makes the constructor throw, and
                // the catch returns an empty list.
                var filtroInicial = new DateTime(ano, mes, 1, 0, 0, 0);
                var filtroFinal = filtroInicial.AddMonths(1);

                // Unlike the interval query, no Apagado or Status filter is applied here.
                var lista = DbConnection.Listar<CompromissoMobileModel>(e => e.DataHoraInicial >= filtroInicial && e.DataHoraInicial <= filtroFinal).ToList().OrderBy(p => p.DataHoraInicial).ToList();
                // With an empty cache the result is the list returned by
                // SincronizarCompromissosPorMes, not a re-read of the local table, and that list
                // is empty when offline or on a server error. A non-empty cache triggers a
                // background refresh that notifies observers.
                if (!lista.Any())
                    lista = await SincronizarCompromissosPorMes(ano, mes, notificar: false);
                else
                    Task.Factory.StartNew(() => SincronizarCompromissosPorMes(ano, mes, notificar: true));

                return lista.ToList();
            }
            catch (Exception ex)
            {
                GravaErro(this, "ListarCompromissosPorMes", ex);
                return new List<CompromissoMobileModel>();
            }
        }

        /// <summary>
        /// Lista dos agendas por intervalo
        /// </summary>
        public Task<List<CompromissoMobileModel>> ListarCompromissosPorIntervalo(DateTime filtroInicial, DateTime filtroFinal)
        {
            try
            {
                // Only confirmed, undeleted rows whose start falls within the two inclusive bounds
                // are returned.
                var lista = DbConnection.Listar<CompromissoMobileModel>(e => e.DataHoraInicial >= filtroInicial && e.DataHoraInicial <= filtroFinal && !e.Apagado && e.Status == StatusConfirmacaoCompromisso.Confirmado).ToList().OrderBy(p => p.DataHoraInicial).ToList();

                // The refresh runs with notificar false, so no observer hears about the rows it
                // stores; they appear only on a later call.
                Task.Factory.StartNew(() => SincronizarCompromissosPorIntervalo(filtroInicial, filtroFinal, notificar: false));

                // The method is not async: the local result is wrapped in a completed Task, so the
                // caller never waits for the network.
                return Task.FromResult( lista.ToList());
            }
            catch (Exception ex)
            {
                GravaErro(this, "ListarCompromissosPorIntervalo", ex);
                return Task.FromResult(new List<CompromissoMobileModel>());
            }
        }

        /// <summary>
        /// Listar a categoria
        /// </summary>
        public async Task<List<CompromissoCategoriaMobileModel>> ListarCategorias()
        {
            try
            {
                // System and deleted categories are hidden from this list, although
                // SincronizarCategoria still stores them.
                var lista = DbConnection.Listar<CompromissoCategoriaMobileModel>(p => !p.Apagado && !p.Sistema).OrderBy(p => p.Nome).ToList();
                if (!lista.Any())
                {
                    await SincronizarCategoria();

                    lista = DbConnection.Listar<CompromissoCategoriaMobileModel>(p => !p.Apagado && !p.Sistema).OrderBy(p => p.Nome).ToList();
                }
                else
                    Task.Factory.StartNew(() => SincronizarCategoria());

                return lista;
            }
            catch (Exception ex)
            {
                GravaErro(this, "Sincronizar", ex);
                return new List<CompromissoCategoriaMobileModel>();
            }
        }



        /// <summary>
        /// Sincronizar com a base local
        /// </summary>
        public async Task<bool> SincronizarCompromissos()
        {
            // Start of the wait, used for the 10-second limit below.
            var date = DateTime.UtcNow;

            // Polls every 200 ms while another sync holds the flag. After 10 seconds it clears the
            // flag and returns false without syncing, so the next caller finds the flag free.
            while (Sincronizando)
            {
                if (date.AddSeconds(10) <= DateTime.UtcNow)
                {
                    Sincronizando = false;
                    return false;
                }
                await Task.Delay(200);
            }
            // The flag is claimed before the online check, so the offline return below clears it
            // by hand; the finally clears it for every exit from the try block.
            Sincronizando = true;

            var isOnline = await UnitOfWork.IsOnline();

            if (!isOnline)
            {
                Sincronizando = false;
                return false;
            }

            try
            {
                // Only rows with EnviadoPorPush equal to 0 count toward the sync watermark, so the
                // newest DataAtualizacao of a row that arrived by push never moves the date sent
                // to the server. Rows still waiting to be sent are left out, and the watermark is
                // read before they are sent.
                var c = DbConnection.Listar<CompromissoMobileModel>("SELECT * FROM CompromissoMobileModel where EnviadoPorPush=0 AND Sincronizado=1 ORDER BY DataAtualizacao DESC LIMIT 1");
                var obj = c.FirstOrDefault();
                // With no qualifying row, the ParameterDateModel is sent without a Date being set.
                var p = new ParameterDateModel();
                if (obj != null)
                    p.Date = obj.DataAtualizacao;

                // Rows with Sincronizado false are uploaded before the pull. Its result is
                // ignored, so the pull goes ahead even when that upload fails.
                await AtualizarStatus();

                var retorno = await PostApiReturn<ReturnListModel<CompromissoMobileModel>>("Agenda/Listar", TipoAutorizacao.Geral, p);
                // A server error returns false; the finally still clears Sincronizando.
                if (retorno.IsError)
                    return false;

                foreach (var item in retorno.List)
                {
                    // Marked synced before saving, so pulled rows are not sent again by
                    // AtualizarStatus.
                    item.Sincronizado = true;
                    var objLocal = DbConnection.Obter<CompromissoMobileModel>(item.Id);
                    // Three cases: an unknown Id is saved and flagged Novo; a known row whose
                    // DataAtualizacao or Apagado differs is saved, and is flagged Novo only when
                    // the server restores a row that is deleted locally; an identical row is
                    // skipped and its reminder is left alone.
                    if (objLocal == null)
                    {
                        // Going through SalvarCompromissoLocal, unlike the month and interval
                        // syncs, schedules or cancels the reminder for pulled rows.
                        SalvarCompromissoLocal(item);
                        item.Novo = true;
                    }
                    else if (objLocal.DataAtualizacao != item.DataAtualizacao || objLocal.Apagado != item.Apagado)
                    {
                        if ((objLocal.Apagado && !item.Apagado))
                            item.Novo = true;

                        SalvarCompromissoLocal(item);
                    }
                }

            }
            catch (Exception ex)
            {
                GravaErro(this, "SincronizarCompromissos", ex);
                return false;
            }
            finally
            {
                // Runs on every exit from the try, including the early IsError return.
                Sincronizando = false;
            }

            return true;
        }

        /// <summary>
        /// Sincronizar os compromissos local com a base externa
        /// </summary>
        public async Task<List<CompromissoMobileModel>> SincronizarCompromissosPorMes(int ano, int mes, bool notificar = true)
        {
            // retorno is assigned here so that the final return has a value on every path, even
            // when the post throws.
            ReturnListModel<CompromissoMobileModel> retorno = new ReturnListModel<CompromissoMobileModel>();
            var listaNotificar = new List<CompromissoMobileModel>();

            var isOnline = await UnitOfWork.IsOnline();

            if (!isOnline)
                return listaNotificar;

            try
            {
                // The server is asked by the first day of the month. Only rows that are new, or
                // whose DataAtualizacao differs from the cached copy, are written and collected.
                var p = new ParameterDateModel(new DateTime(ano, mes, 1, 0, 0, 0));
                retorno = await PostApiReturn<ReturnListModel<CompromissoMobileModel>>("Agenda/ListarPorMes", TipoAutorizacao.Geral, p);
                if (retorno.IsError || retorno.List.Count == 0)
                    return listaNotificar;

                //Atualizar os dados locais
                foreach (var item in retorno.List)
                {
                    var objLocal = DbConnection.Obter<CompromissoMobileModel>(item.Id);
                    if (objLocal == null || objLocal.DataAtualizacao != item.DataAtualizacao)
                    {
                        item.Sincronizado = true;
                        // Written with DbConnection.Salvar directly, so no reminder is scheduled
                        // or cancelled for these rows, unlike in SincronizarCompromissos.
                        DbConnection.Salvar(item);
                        listaNotificar.Add(item);
                    }
                }

                //notificar os observadores
                if (notificar && listaNotificar.Any())
                    NotificarObservadores(listaNotificar);
            }
            catch (Exception ex)
            {
                GravaErro(this, "SincronizarCompromissosPorMes", ex);
            }

            // The return is the server's full list, including unchanged rows, while observers get
            // only the changed ones. When offline, on a server error or on an empty reply, the
            // empty listaNotificar is returned instead.
            return retorno.List;
        }

        /// <summary>
        /// Listar os compromissos de acordo com o período informado
        /// </summary>
        public async Task<List<CompromissoMobileModel>> SincronizarCompromissosPorIntervalo(DateTime dataInicial, DateTime dataFinal, bool notificar = true)
        {
            ReturnListModel<CompromissoMobileModel> retorno = new ReturnListModel<CompromissoMobileModel>();
            var listaNotificar = new List<CompromissoMobileModel>();

            var isOnline = await UnitOfWork.IsOnline();

            if (!isOnline)
                return listaNotificar;

            try
            {
                // Same flow as SincronizarCompromissosPorMes, with both bounds sent to the server
                // and the same direct save that leaves reminders untouched.
                var p = new ParameterDateIntervalModel(dataInicial, dataFinal);
                retorno = await PostApiReturn<ReturnListModel<CompromissoMobileModel>>("Agenda/ListarPorIntervalo", TipoAutorizacao.Geral, p);
                if (retorno.IsError || retorno.List.Count == 0)
                    return listaNotificar;

                //Atualizar os dados locais
                foreach (var item in retorno.List)
                {
                    var objLocal = DbConnection.Obter<CompromissoMobileModel>(item.Id);
                    if (objLocal == null || objLocal.DataAtualizacao != item.DataAtualizacao)
                    {
                        item.Sincronizado = true;
                        DbConnection.Salvar(item);
                        listaNotificar.Add(item);
                    }
                }

                //notificar os observadores
                if (notificar && listaNotificar.Any())
                    NotificarObservadores(listaNotificar);
            }
            catch (Exception ex)
            {
                GravaErro(this, "SincronizarCompromissosPorIntervalo", ex);
            }

            return retorno.List;
        }
        
        /// <summary>
        /// Listar os convidados de um compromisso
        /// </summary>
        public async Task<List<CompromissoUsuarioMobileModel>> SincronizarConvidados(long compromissoId, bool notificar = true)
        {
            ReturnListModel<CompromissoUsuarioMobileModel> retorno = new ReturnListModel<CompromissoUsuarioMobileModel>();
            var listaNotificar = new List<CompromissoUsuarioMobileModel>();

            var isOnline = await UnitOfWork.IsOnline();

            if (!isOnline)
                return listaNotificar;

            try
            {
                // Same flow as the appointment syncs, keyed by the appointment Id.
                var p = new ParameterIdModel(compromissoId);
                retorno = await PostApiReturn<ReturnListModel<CompromissoUsuarioMobileModel>>("Agenda/ListarConvidados", TipoAutorizacao.Geral, p);
                if (retorno.IsError || retorno.List.Count == 0)
                    return listaNotificar;

                //Atualizar os dados locais
                foreach (var item in retorno.List)
                {
                    var objLocal = DbConnection.Obter<CompromissoUsuarioMobileModel>(item.Id);
                    // A guest row is also rewritten when only Status or Apagado differs, so an
                    // answer that leaves DataAtualizacao unchanged is still picked up.
                    // Sincronizado is not set on guest rows.
                    if (objLocal == null || objLocal.DataAtualizacao != item.DataAtualizacao || objLocal.Status != item.Status || objLocal.Apagado != item.Apagado)
                    {
                        DbConnection.Salvar(item);
                        listaNotificar.Add(item);
                    }
                }

                //notificar os observadores
                if (notificar && listaNotificar.Any())
                    NotificarObservadores(listaNotificar);
            }
            catch (Exception ex)
            {
                GravaErro(this, "SincronizarConvidados", ex);
            }

            return retorno.List;
        }

        /// <summary>
        /// Listar os anexos de um compromisso
        /// </summary>
        public async Task<List<CompromissoAnexoMobileModel>> SincronizarAnexos(long compromissoId, bool notificar = true)
        {
            ReturnListModel<CompromissoAnexoMobileModel> retorno = new ReturnListModel<CompromissoAnexoMobileModel>();
            var listaNotificar = new List<CompromissoAnexoMobileModel>();

            var isOnline = await UnitOfWork.IsOnline();

            if (!isOnline)
                return listaNotificar;

            try
            {
                var p = new ParameterIdModel(compromissoId);
                retorno = await PostApiReturn<ReturnListModel<CompromissoAnexoMobileModel>>("Agenda/ListarAnexos", TipoAutorizacao.Geral, p);
                if (retorno.IsError || retorno.List.Count == 0)
                    return listaNotificar;

                //Atualizar os dados locais
                foreach (var item in retorno.List)
                {
                    // Every link row is saved unconditionally. The attachment it points to is
                    // saved only when it is absent locally or when its stored DataAtualizacao
                    // differs from the link row's DataAtualizacao, and only those links are
                    // reported to observers. A link with a null Anexo is saved but never reported.
                    DbConnection.Salvar(item);
                    if (item.Anexo != null)
                    {
                        var anexoModel = DbConnection.Obter<AnexoModel>(item.Anexo.Id);
                        if (anexoModel == null || anexoModel.DataAtualizacao != item.DataAtualizacao)
                        {
                            DbConnection.Salvar(item.Anexo);
                            listaNotificar.Add(item);
                        }
                    }
                }

                //notificar os observadores
                if (notificar && listaNotificar.Any())
                    NotificarObservadores(listaNotificar);
            }
            catch (Exception ex)
            {
                GravaErro(this, "SincronizarAnexos", ex);
            }

            return retorno.List;
        }

        /// <summary>
        /// Atualizar os status pendentes dos convidados
        /// </summary>
        private async Task<bool> AtualizarStatus()
        {
            try
            {
                // Offline returns false and leaves every pending row for a later call.
                var isOnline = await UnitOfWork.IsOnline();
                if (!isOnline)
                    return false;

                //Enviar para o servidor
                var lista = DbConnection.Listar<CompromissoMobileModel>(p => p.Sincronizado == false);
                if (!lista.Any())
                    return true;

                var retorno = await PostApiReturn<ReturnBooleanModel>("Agenda/AtualizarStatus", TipoAutorizacao.Geral, lista);
                if (retorno.IsError)
                    return false;

                // A reply whose Result is false leaves the rows pending and returns false; only a
                // true Result marks them synced.
                if (retorno.Result)
                {
                    foreach (var item in lista)
                    {
                        item.Sincronizado = true;
                        // DataAtualizacao takes the server's clock, so later comparisons against
                        // pulled rows use the server's value rather than the local UTC time
                        // written when the status changed.
                        item.DataAtualizacao = retorno.DateTimeServer;
                        DbConnection.Salvar(item);
                    }
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                GravaErro(this, "AtualizarStatus", ex);
                return false;
            }
        }

        /// <summary>
        /// Sincronizar com a base local
        /// </summary>
        public async Task SincronizarCategoria()
        {
            List<CompromissoCategoriaMobileModel> listaNotificar = new List<CompromissoCategoriaMobileModel>();

            var isOnline = await UnitOfWork.IsOnline();

            if (!isOnline)
                return;

            try
            {
                // The watermark is the newest DataAtualizacao over all category rows; unlike the
                // appointment watermark, no EnviadoPorPush or Sincronizado filter is applied.
                var c = DbConnection.Listar<CompromissoCategoriaMobileModel>("SELECT * FROM CompromissoCategoriaMobileModel ORDER BY DataAtualizacao DESC LIMIT 1");
                var obj = c.FirstOrDefault();
                var p = new ParameterDateModel();
                if (obj != null)
                    p.Date = obj.DataAtualizacao;

                var retorno = await PostApiReturn<ReturnListModel<CompromissoCategoriaMobileModel>>("Agenda/ListarCategorias", TipoAutorizacao.Geral, p);
                if (retorno.IsError)
                    return;

                // New or changed categories are saved and always reported, since this sync has no
                // notificar switch.
                foreach (var item in retorno.List)
                {
                    var objLocal = DbConnection.Obter<CompromissoCategoriaMobileModel>(item.Id);
                    if (objLocal == null || objLocal.DataAtualizacao != item.DataAtualizacao)
                    {
                        DbConnection.Salvar(item);
                        listaNotificar.Add(item);
                    }
                }

                if (listaNotificar.Any())
                    NotificarObservadores(listaNotificar);
            }
            catch (Exception ex)
            {
                GravaErro(this, "Sincronizar", ex);
            }
        }

        #region Observer

        /// <summary>
        /// Observar atualizações em asssunto de agenda
        /// </summary>
        private static readonly IList<IAgendaObserver> Observadores = new List<IAgendaObserver>();

        /// <summary>
        /// Observar atualizações em categorias
        /// </summary>
        private static readonly IList<ICompromissoCategoriaObserver> ObservadoresAssunto = new List<ICompromissoCategoriaObserver>();

        /// <summary>
        /// Guards both observer lists. Every registration, removal and notification takes it, and a
        /// notification holds it while each observer runs.
        /// </summary>
        private static readonly object Lock = new object();


        /// <summary>
        /// Keeps one observer per concrete type: the first entry that is null or has the same
        /// runtime type name as o is removed before o is added. Only that first match is removed
        /// per call, any exception from that step is swallowed, and registering the same instance
        /// again moves it to the end of the list.
        /// </summary>
        public static void RegistrarObservador(IAgendaObserver o)
        {
            lock (Lock)
            {
                try //Removendo modals da mesma classe, para não acumular
                {
                    var model = Observadores.FirstOrDefault(p => p == null || p.GetType().FullName == o.GetType().FullName);
                    Observadores.Remove(model);
                }
                catch { }

                if (!Observadores.Contains(o))
                    Observadores.Add(o);
            }
        }

        /// <summary>
        /// Removing an observer that is not in the list does nothing.
        /// </summary>
        public static void RemoverObservador(IAgendaObserver o)
        {
            lock (Lock)
            {
                if (Observadores.Contains(o))
                    Observadores.Remove(o);
            }
        }

        /// <summary>
        /// Category observers are not replaced by type; only the same instance is kept from being
        /// added twice.
        /// </summary>
        public static void RegistrarObservador(ICompromissoCategoriaObserver o)
        {
            lock (Lock)
            {
                if (!ObservadoresAssunto.Contains(o))
                    ObservadoresAssunto.Add(o);
            }
        }

        public static void RemoverObservador(ICompromissoCategoriaObserver o)
        {
            lock (Lock)
            {
                if (ObservadoresAssunto.Contains(o))
                    ObservadoresAssunto.Remove(o);
            }
        }

        /// <summary>
        /// Enviar a nofitação para todos os observadores registrados
        /// </summary>
        /// <param name="model">O compromisso a ser notificado</param>
        internal async void NotificarObservadores(CompromissoMobileModel model)
        {
            // The method is async void, so the caller never waits. The 100 ms delay lets the
            // caller finish its own work before observers run, on the captured context if there is
            // one and otherwise on a thread-pool thread.
            await Task.Delay(100);

            lock (Lock)
            {
                foreach (var o in Observadores)
                {
                    // Each observer is called inside its own try, so one that throws does not stop
                    // the rest, and the error is dropped without logging.
                    try
                    {
                        o.UpdateItem(model);
                    }
                    catch //Para funcionar quando chamar em background
                    { }
                }
            }
        }

        /// <summary>
        /// Guest changes go to the agenda observers through the UpdateItem overload for this model
        /// type.
        /// </summary>
        internal async void NotificarObservadores(CompromissoUsuarioMobileModel model)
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
                    catch //Para funcionar quando chamar em background
                    { }
                }
            }
        }

        /// <summary>
        /// Attachment link changes also go to the agenda observers, through their own UpdateItem
        /// overload.
        /// </summary>
        internal async void NotificarObservadores(CompromissoAnexoMobileModel model)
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
                    catch //Para funcionar quando chamar em background
                    { }
                }
            }
        }

        /// <summary>
        /// The list variants make one UpdateList call per observer, and every observer receives the
        /// same list object.
        /// </summary>
        internal async void NotificarObservadores(IList<CompromissoMobileModel> lista)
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
                    catch //Para funcionar quando chamar em background
                    { }
                }
            }
        }

        internal async void NotificarObservadores(IList<CompromissoUsuarioMobileModel> lista)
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
                    catch //Para funcionar quando chamar em background
                    { }
                }
            }
        }

        internal async void NotificarObservadores(IList<CompromissoAnexoMobileModel> lista)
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
                    catch //Para funcionar quando chamar em background
                    { }
                }
            }
        }

        /// <summary>
        /// Category changes are the only ones sent to ObservadoresAssunto rather than Observadores.
        /// </summary>
        internal async void NotificarObservadores(IList<CompromissoCategoriaMobileModel> lista)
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
                    catch //Para funcionar quando chamar em background
                    { }
                }
            }
        }

        #endregion
    }
}
