/*
 * Keeps a local database of chat conversations, messages, attachments and support tickets in step
 * with a server API, and tells registered observers about each change. List methods read the local
 * tables first, in pages of 21 where messages are paged, and start background sync. The sync chain
 * posts pending outgoing messages, pushes unsynced status changes, then pulls new or older
 * conversations and messages, inserting or updating local rows. Static flags shared by every
 * instance mark a sync step as running; a later caller polls every 200 ms and gives up after 10
 * seconds. Outgoing messages are stored first with a negative Id and are replaced by the server's
 * copy once sent.
 */
using Weldelia.Mobile.MobileServices.Base;
using Weldelia.Models;
using Weldelia.Models.Base;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Weldelia.Mobile.Helpers;
using Weldelia.Models.Mensagem;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices.Interfaces;
using System.Linq;
using Weldelia.Models.Usuario;
using Weldelia.Models.Empresa;
using Weldelia.Models.Atendimento;
using Weldelia.Mobile.MobileModels.Interfaces;

namespace Weldelia.Mobile.MobileServices
{
    public class MensagemMobileService : BaseMobileService
    {
        public static ConversaMobileModel ConversaAtiva;
        public static ConversaMobileModel ConversaBackground;
        /// <summary>
        /// Static, so every service instance and every screen shares one observer list; within this
        /// class it is only read or changed while holding Lock.
        /// </summary>
        public static readonly IList<IMensagemObserver> Observadores = new List<IMensagemObserver>();
        /// <summary>
        /// Guards Observadores in RegistrarObservador, RemoverObservador and each notification
        /// loop, so the list is not changed by those methods while a notification walks it.
        /// </summary>
        private static readonly object Lock = new object();

        /// <summary>
        /// The four tables are created before any query runs, because every public method assumes
        /// they exist.
        /// </summary>
        public MensagemMobileService(IUnitOfWork sqLite)
                : base(sqLite)
        {
            TableCreate(typeof(AnexoModel), false);
            TableCreate(typeof(ConversaMobileModel), false);
            TableCreate(typeof(MensagemMobileModel), false);
            TableCreate(typeof(AtendimentoMobileModel), false);
        }

        #region [ PUBLIC METHODS ]

        #region [ DB ]

        /// <summary>
        /// Saves the message, then its attachment if one is set, and then notifies observers. For
        /// an unsynced message it also runs the two-argument AtualizarStatus, which raises older
        /// received messages to this status and starts a background push. Failures are logged
        /// through GravaErro and not rethrown, so the caller cannot tell whether the save happened.
        /// </summary>
        public void SalvarLocal(MensagemMobileModel msg)
        {
            try
            {
                DbConnection.Salvar(msg);
                if (msg.Anexo != null)
                    DbConnection.Salvar(msg.Anexo);
                NotificarObservadores(msg);
                // This uses the default atualizarAgora = true, so the status push to the server
                // starts on a background task right away.
                if (!msg.Sincronizado)
                    AtualizarStatus(msg);
            }
            catch (Exception ex)
            {
                GravaErro(this, "SalvarLocal", ex);
            }
        }

        /// <summary>
        /// Unlike ObterMensagemPorIdInterno, this does not pass the row through Configurar, so
        /// Anexo is not filled in.
        /// </summary>
        public MensagemMobileModel ObterMensagem(long id)
        {
            return DbConnection.Obter<MensagemMobileModel>(id);
        }

        /// <summary>
        /// Picks a value above both the largest IdInterno and the Id of the row with Id &gt; 0 that
        /// has the highest IdInterno; each lookup falls back to 1. Example: largest IdInterno 5 and
        /// that Id 3 gives 6; IdInterno 5 and Id 9 gives 10; an empty table gives 1 and 1, so 2.
        /// </summary>
        private long ObterProximoIdInterno()
        {
            var mensagem = DbConnection.Listar<MensagemMobileModel>("SELECT * FROM MensagemMobileModel WHERE IdInterno > 0 ORDER BY IdInterno DESC LIMIT 1")?.FirstOrDefault();
            var proximoIdInterno = mensagem?.IdInterno ?? 1;

            var mensagemIdPositivo = DbConnection.Listar<MensagemMobileModel>("SELECT * FROM MensagemMobileModel WHERE Id > 0 ORDER BY IdInterno DESC LIMIT 1")?.FirstOrDefault();
            var proximoId = mensagemIdPositivo?.Id ?? 1;

            // When the positive Id is not above the IdInterno, the IdInterno wins; otherwise the
            // Id is used. Either way the result is one more than the larger of the two.
            if (proximoId <= proximoIdInterno)
                proximoId = proximoIdInterno + 1;
            else
                proximoId += 1;

            return proximoId;
        }

        /// <summary>
        /// Returns null when no row has that IdInterno; otherwise the attachment is loaded through
        /// Configurar.
        /// </summary>
        public MensagemMobileModel ObterMensagemPorIdInterno(long id)
        {
            return Configurar(DbConnection.Obter<MensagemMobileModel>(p => p.IdInterno == id));
        }

        /// <summary>
        /// Newest row by DataCriacao in the conversation, skipping deleted (Apagada) ones.
        /// Configurar(ConversaMobileModel) uses it to fill UltimaMensagem.
        /// </summary>
        public MensagemMobileModel ObterUltimaMensagem(TipoConversa tipo, long conversaId)
        {
            var ultima = DbConnection.Obter<MensagemMobileModel>("SELECT * FROM MensagemMobileModel WHERE TipoConversa=? and ConversaId=? and MeuStatus<>? ORDER BY DataCriacao DESC LIMIT 1", tipo, conversaId, TipoMensagemStatus.Apagada);
            return Configurar(ultima);
        }

        /// <summary>
        /// Soft-deletes one message so the deletion can reach the server. The row is kept, marked
        /// Apagada and unsynced, and AtualizarStatus() later sends it and marks it synced. Only
        /// messages with Id &gt; 0 are accepted; pending local messages carry a negative Id and
        /// give false.
        /// </summary>
        public async Task<bool> RemoverMensagem(MensagemMobileModel msg)
        {
            try
            {
                // Runs before the argument check, so deleted rows already confirmed by the server
                // are purged even when msg is null or the call returns false.
                DbConnection.Execute("DELETE FROM MensagemMobileModel WHERE MeuStatus=? and Sincronizado=1", TipoMensagemStatus.Apagada);
                // A positive Id means the server already knows the message, so there is a server
                // id to send with the Apagada status.
                if (msg != null && msg.Id > 0)
                {
                    msg.MeuStatus = TipoMensagemStatus.Apagada;
                    msg.Sincronizado = false;
                    msg.DataAtualizacao = DateTime.UtcNow;
                    DbConnection.Salvar(msg);
                    NotificarObservadores(msg);
                    // Not awaited, so the method returns true before the server has confirmed the
                    // deletion.
                    Task.Factory.StartNew(new Func<Task<bool>>(AtualizarStatus));
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                GravaErro(this, "RemoverMensagem", ex);
                return false;
            }
        }

        /// <summary>
        /// Conversations are matched on both Id and Tipo, since a support conversation and a group
        /// conversation may share an Id. Configurar then runs two more queries, one for the last
        /// message and one for the unread count.
        /// </summary>
        public ConversaMobileModel ObterConversa(TipoConversa tipo, long conversaId)
        {
            return Configurar(DbConnection.Obter<ConversaMobileModel>("SELECT * FROM ConversaMobileModel WHERE Id=? and Tipo=? LIMIT 1", conversaId, tipo));
        }

        /// <summary>
        /// Asks the server first and changes nothing locally unless it agrees. On success, every
        /// local message of the conversation is deleted whatever its status. The object is flagged
        /// with LimparConversa and a null UltimaMensagem so observers clear their view. Returns
        /// false when offline with local messages, on a server refusal or on an exception.
        /// </summary>
        public async Task<bool> RemoverConversa(ConversaMobileModel conversa)
        {
            try
            {
                // A conversation with no local messages counts as removed without any server call;
                // see RemoverConversaOnline.
                if (await RemoverConversaOnline(conversa))
                {
                    // Only support conversations lose their stored row and are flagged Apagado.
                    // Group conversations keep their row and only lose their messages.
                    if (conversa.Tipo == TipoConversa.Suporte)
                    {
                        DbConnection.Remover<ConversaMobileModel>(conversa.IdInterno);
                        conversa.Apagado = true;
                    }

                    // Hard delete by TipoConversa and ConversaId; pending sent messages of this
                    // conversation that were never sent are removed too.
                    DbConnection.Execute("DELETE FROM MensagemMobileModel WHERE TipoConversa=? and ConversaId=?", conversa.Tipo, conversa.Id);
                    conversa.UltimaMensagem = null;
                    conversa.LimparConversa = true;
                    NotificarObservadores(conversa);
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                GravaErro(this, "RemoverConversa", ex);
                return false;
            }
        }

        /// <summary>
        /// Counts received messages whose MeuStatus is below Lida. With the status order noted
        /// further down (Enviando, Enviado, Recebido, Lida, Apagada), deleted messages sit above
        /// Lida and are not counted.
        /// </summary>
        public int ObterMensagensNaoLidas(TipoConversa tipo, long conversaId)
        {
            var ultima = DbConnection.ExecuteScalar<int>("SELECT COUNT(*) FROM MensagemMobileModel WHERE TipoConversa=? and ConversaId=? and Tipo=? and MeuStatus<?", tipo, conversaId, TipoMensagem.Recebida, TipoMensagemStatus.Lida);
            return ultima;
        }

        /// <summary>
        /// Ticket messages are stored as support messages with ConversaId 0 and are told apart by
        /// AtendimentoId.
        /// </summary>
        public int ObterMensagensNaoLidas(long atendimentoId)
        {
            var ultima = DbConnection.ExecuteScalar<int>("SELECT COUNT(*) FROM MensagemMobileModel WHERE TipoConversa=? and ConversaId=? and Tipo=? and MeuStatus<? and AtendimentoId=?", TipoConversa.Suporte, 0, TipoMensagem.Recebida, TipoMensagemStatus.Lida, atendimentoId);
            return ultima;
        }

        /// <summary>
        /// Counts visible conversations (Apagado = 0, Id &gt; 0) that have at least one received
        /// message below Lida. The Id &gt; 0 filter leaves out the Id 0 support conversation
        /// created by ObterAtendimento.
        /// </summary>
        public int ObterConversasNaoLidas(TipoConversa tipo)
        {
            var ultima = DbConnection.ExecuteScalar<int>($@"SELECT COUNT(*) 
                FROM ConversaMobileModel WHERE Apagado = 0 AND Id > 0 and EXISTS(SELECT * 
						FROM MensagemMobileModel
						WHERE MensagemMobileModel.ConversaId = ConversaMobileModel.Id and TipoConversa=? and Tipo=? and MeuStatus<?);", tipo, TipoMensagem.Recebida, TipoMensagemStatus.Lida);
            return ultima;
        }

        /// <summary>
        /// Counts tickets that have at least one unread received message, joining messages to
        /// tickets on AtendimentoId.
        /// </summary>
        public int ObterAtendimentoNaoLidos()
        {
            var ultima = DbConnection.ExecuteScalar<int>($@"SELECT COUNT(*) 
                FROM AtendimentoMobileModel WHERE EXISTS(SELECT * 
						FROM MensagemMobileModel
						WHERE MensagemMobileModel.AtendimentoId = AtendimentoMobileModel.Id and TipoConversa=? and Tipo=? and MeuStatus<?);", TipoConversa.Suporte, TipoMensagem.Recebida, TipoMensagemStatus.Lida);
            return ultima;
        }

        /// <summary>
        /// Counts every message of the conversation, including deleted, sent and pending ones;
        /// RemoverConversaOnline treats zero as nothing to remove on the server.
        /// </summary>
        public int ObterTotalDeMensagens(TipoConversa tipo, long conversaId)
        {
            return DbConnection.ExecuteScalar<int>("SELECT COUNT(*) FROM MensagemMobileModel WHERE TipoConversa=? and ConversaId=?", tipo, conversaId);
        }

        // Os status estão seguindo a ordem: Enviando, Enviado, Recebido, Lida, Apagada
        // Quando eu mudou o status eu não altero a msg, só as que possuem status < do que eu quero
        public void AtualizarStatus(ConversaMobileModel conversa)
        {
            // Loads the stored row by IdInterno and returns quietly if it is gone, so a removed
            // conversation is neither re-saved nor announced.
            var c = DbConnection.Obter<ConversaMobileModel>(conversa.IdInterno);
            if (c == null)
                return;
            // Copies the caller's values onto the stored row, and that row is what gets saved and
            // sent to observers.
            CopiarPropriedades(conversa, c);
            DbConnection.Salvar(c);
            NotificarObservadores(c);
        }

        /// <summary>
        /// A single UPDATE raises every received message in the same conversation with Id &lt;=
        /// msg.Id and a lower status to msg.MeuStatus, and marks them unsynced. A status is never
        /// lowered. Example: msg Id 40 with Lida; received rows 38 (Recebido), 39 (Lida) and 41
        /// (Recebido) give only 38 becoming Lida. Row 39 is already there and 41 is newer. The msg
        /// object itself is not saved here.
        /// </summary>
        public void AtualizarStatus(MensagemMobileModel msg, bool atualizarAgora = true)
        {
            try
            {
                // Sincronizado=0 puts the touched rows into the set that AtualizarStatus() sends
                // to the server.
                DbConnection.Execute(@"UPDATE MensagemMobileModel SET MeuStatus=?, Sincronizado=0
                    WHERE TipoConversa=? AND ConversaId=? AND Tipo=? AND Id<=? AND MeuStatus < ?"
                    , msg.MeuStatus, msg.TipoConversa, msg.ConversaId, TipoMensagem.Recebida, msg.Id, msg.MeuStatus);

                // Callers that change several messages can pass false and push once at the end.
                if (atualizarAgora)
                    Task.Factory.StartNew(new Func<Task<bool>>(AtualizarStatus));
            }
            catch (Exception ex)
            {
                // Errors go through ErrorHelper with false rather than GravaErro, so a failed
                // status update only reaches that handler.
                ErrorHelper.TratarErro(this, "AtualizarStatus", ex, false);
            }
        }

        /// <summary>
        /// Public and static, so its value is shared by every instance and can be read from outside
        /// the class.
        /// </summary>
        public static bool EnviandoMensagens = false;
        private static readonly object EnviandoMensagensLock = new object();
        /// <summary>
        /// Posts every pending outgoing message in one batch and swaps each local copy for the
        /// server's copy. Returns true when there is nothing to send or the swap ran, and false
        /// when offline, on an API error, when the server returns an empty list or on an exception.
        /// SincronizarMensagems stops the whole sync on false.
        /// </summary>
        private async Task<bool> EnviarMensagens()
        {
            var now = DateTime.UtcNow;
            // The static flag lets one send run at a time: it is checked and set under a lock, so
            // two threads cannot both take it. A caller polls every 200 ms and, after 10 seconds,
            // clears the flag and gives up with false. The flag is always cleared in finally.
            while (true)
            {
                lock (EnviandoMensagensLock)
                    if (!EnviandoMensagens)
                    {
                        EnviandoMensagens = true;
                        break;
                    }

                if (now.AddSeconds(10) <= DateTime.UtcNow)
                {
                    EnviandoMensagens = false;
                    return false;
                }

                await Task.Delay(200);
            }

            try
            {
                if (!await UnitOfWork.IsOnline())
                    return false;

                // Pending outgoing rows are sent messages still in Enviando with a positive
                // IdInterno, which is how EnviarMensagem stores them.
                var lista = DbConnection.Listar<MensagemMobileModel>("SELECT * FROM MensagemMobileModel WHERE Tipo=? and MeuStatus=? and IdInterno > 0", TipoMensagem.Enviada, TipoMensagemStatus.Enviando);
                if (!lista.Any())
                    return true;

                // The whole list goes in one request, so one API error leaves every message
                // pending for the next run.
                var retorno = await PostApiReturn<ReturnListModel<MensagemMobileModel>>("Mensagem/EnviarPorLista", TipoAutorizacao.Quiosque, lista.ToList());
                if (retorno.IsError)
                    return false;

                if (retorno.List.Any())
                {
                    foreach (var item in retorno.List)
                    {
                        // Each returned message is matched to its local row by the IdInterno sent
                        // with it. If no local row matches, the null dereference below throws and
                        // the catch returns false.
                        var mobile = ObterMensagemPorIdInterno(item.IdInterno);
                        item.DataCriacao = mobile.DataCriacao;
                        // The pending row is removed by its negative Id before the server copy is
                        // saved under the server Id, so the message does not appear twice. The
                        // local DataCriacao was copied first so its place in the list stays the
                        // same.
                        DbConnection.Remover<MensagemMobileModel>(mobile.Id);
                        item.Sincronizado = true;
                        DbConnection.Salvar(item);
                    }
                    // Observers get the server copies, loaded with attachments and sorted oldest
                    // first.
                    NotificarObservadores(ListarConfigurado(retorno.List));
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                GravaErro(this, "EnviarMensagens", ex);
                return false;
            }
            finally
            {
                EnviandoMensagens = false;
            }
        }

        /// <summary>
        /// Shared by every instance. It is set for the whole of a run and cleared in finally. A
        /// caller that finds it set waits in 200 ms steps, and after 10 seconds clears it and
        /// returns false.
        /// </summary>
        public static bool AtualizandoStatus = false;
        /// <summary>
        /// Pushes status changes to the server: every unsynced row that is either received (read or
        /// received receipts) or deleted by RemoverMensagem. It sends MensagemId, Status and
        /// DataAtualizacao for each. Returns true when there is nothing to send or the server
        /// accepts, and false otherwise. The sync methods call it first and stop on false, so being
        /// offline also stops them.
        /// </summary>
        public async Task<bool> AtualizarStatus()
        {
            var now = DateTime.UtcNow;
            while (AtualizandoStatus)
            {
                if (now.AddSeconds(10) <= DateTime.UtcNow)
                {
                    AtualizandoStatus = false;
                    return false;
                }

                await Task.Delay(200);
            }

            AtualizandoStatus = true;

            try
            {
                if (!await UnitOfWork.IsOnline())
                    return false;

                // Example: a received message raised to Lida by AtualizarStatus(msg) has
                // Sincronizado 0 and is picked up; a sent message in Enviando is not, since it is
                // neither received nor Apagada.
                var lista = DbConnection.Listar<MensagemMobileModel>("SELECT * FROM MensagemMobileModel WHERE (Tipo=? or MeuStatus=?) and Sincronizado=0", TipoMensagem.Recebida, TipoMensagemStatus.Apagada);
                if (!lista.Any())
                    return true;

                var status = new List<MensagemStatusMobileModel>();
                foreach (var item in lista)
                {
                    var model = new MensagemStatusMobileModel
                    {
                        MensagemId = item.Id,
                        Status = item.MeuStatus,
                        DataAtualizacao = item.DataAtualizacao,
                    };
                    status.Add(model);
                }

                var retorno = await PostApiReturn<ReturnBooleanModel>("Mensagem/MudarStatusPorLista", TipoAutorizacao.Quiosque, status);
                if (retorno.IsError)
                    return false;

                // On a false Result the rows stay unsynced and are sent again by the next run.
                if (retorno.Result)
                {
                    foreach (var item in lista)
                    {
                        item.Sincronizado = true;
                        DbConnection.Salvar(item);
                        NotificarObservadores(Configurar(item));
                    }
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                GravaErro(this, "AtualizarStatus", ex);
                return false;
            }
            finally
            {
                AtualizandoStatus = false;
            }
        }

        #endregion

        #region [ ONLINE ]

        /// <summary>
        /// Returns true without a network call when there are no local messages, and false when
        /// offline. Otherwise it returns the server's Result, with false on an API error or
        /// exception.
        /// </summary>
        private async Task<bool> RemoverConversaOnline(ConversaMobileModel conversa)
        {
            // ObterTotalDeMensagens counts deleted and pending rows too, so any local row at all
            // forces the server call.
            if (ObterTotalDeMensagens(conversa.Tipo, conversa.Id) == 0)
                return true;

            if (!await UnitOfWork.IsOnline())
                return false;

            try
            {
                var retorno = await PostApiReturn<ReturnBooleanModel>("Mensagem/RemoverConversa", TipoAutorizacao.Quiosque, conversa);
                if (retorno.IsError)
                    return false;
                else
                    return retorno.Result;
            }
            catch (Exception ex)
            {
                GravaErro(this, "RemoverConversaOnline", ex);
                return false;
            }
        }

        #endregion

        #endregion

        #region [ PUBLIC METHODS ]

        #region [ DB ]

        /// <summary>
        /// Reads the visible support conversations, Id &gt; 0, newest update first;
        /// ListarConfigurado then re-sorts them by last message time. With offline set, only the
        /// local list is returned. An empty local list waits for a full server fetch; otherwise the
        /// local list is returned at once and sync runs in the background.
        /// </summary>
        public async Task<List<ConversaMobileModel>> ListarConversas(bool offline = false)
        {
            var list = DbConnection.Listar<ConversaMobileModel>(p => p.Apagado == false && p.Tipo == TipoConversa.Suporte && p.Id > 0)
                .OrderByDescending(p => (p.DataAtualizacao))
                .ToList();

            if (offline)
                return list == null ? new List<ConversaMobileModel>() : ListarConfigurado(list);

            // With no local rows, a null date asks the server for every conversation, and the
            // caller waits for that fetch and its message syncs.
            if (!list.Any())
                return ListarConfigurado(await ListarConversasOnLine(null));
            else
            {
                // Not awaited; anything the background sync changes reaches the screen through the
                // observers, not through this return value.
                Task.Factory.StartNew(new Func<Task<bool>>(() => SincronizarConversas(true)));
                return ListarConfigurado(list.ToList());
            }
        }

        /// <summary>
        /// Same as ListarConversas for group conversations, but with no Id &gt; 0 filter. On an
        /// empty local table it fetches from the server and then also runs
        /// SincronizarConversasGrupo before returning. That runs ListarConversasGrupoOnLine again,
        /// using the newest stored DataAtualizacao.
        /// </summary>
        public async Task<List<ConversaMobileModel>> ListarConversasGrupo(bool offline = false)
        {
            var list = DbConnection.Listar<ConversaMobileModel>(p => p.Apagado == false && p.Tipo == TipoConversa.Grupo)
                .OrderByDescending(p => (p.DataAtualizacao))
                .ToList();

            if (offline)
                return list == null ? new List<ConversaMobileModel>() : ListarConfigurado(list);

            // The list fetched before SincronizarConversasGrupo is the one returned; rows changed
            // by the second fetch reach the screen only through observers.
            if (!list.Any())
            {
                var temp = await ListarConversasGrupoOnLine(null);
                await SincronizarConversasGrupo(true);
                return ListarConfigurado(temp);
            }
            else
            {
                Task.Factory.StartNew(new Func<Task<bool>>(() => SincronizarConversasGrupo(true)));
                return ListarConfigurado(list.ToList());
            }
        }

        /// <summary>
        /// Returns one page of 21 messages, newest first, starting after registroInicial, with
        /// deleted ones skipped. ListarConfigurado then orders the page oldest first. Example:
        /// registroInicial 21 yields the 22nd to 42nd newest messages.
        /// </summary>
        public async Task<List<MensagemMobileModel>> ListarMensagensHistorico(TipoConversa tipo, long conversaId, int registroInicial)
        {
            var list = DbConnection.Listar<MensagemMobileModel>(p => p.TipoConversa == tipo && p.ConversaId == conversaId && p.MeuStatus != TipoMensagemStatus.Apagada)
                .OrderByDescending(p => p.DataCriacao)
                .Skip(registroInicial)
                .Take(21)
                .ToList();

            // The server is asked for older messages when a page comes back short. The local query
            // is then repeated, so the result always comes from the database.
            if (list.Count() < 21)
            {
                await SicnronizarMensagensHistoricoOnLine(tipo, conversaId);

                list = DbConnection.Listar<MensagemMobileModel>(p => p.TipoConversa == tipo && p.ConversaId == conversaId && p.MeuStatus != TipoMensagemStatus.Apagada)
                    .OrderByDescending(p => p.DataCriacao)
                    .Skip(registroInicial)
                    .Take(21)
                    .ToList();
            }

            // Support conversations sync by conversation id. Group sync has no conversation filter
            // and pulls messages for all groups.
            if (tipo == TipoConversa.Suporte)
                _ = Task.Factory.StartNew(new Func<Task<bool>>(() => SincronizarMensagems(conversaId)));
            else
                _ = Task.Factory.StartNew(new Func<Task<bool>>(SincronizarMensagemsGrupo));

            return ListarConfigurado(list);
        }

        /// <summary>
        /// Same paging as ListarMensagensHistorico, for the messages of one ticket: support
        /// messages with ConversaId 0 and this AtendimentoId.
        /// </summary>
        public async Task<List<MensagemMobileModel>> ListarMensagensAtendimentoHistorico(long atendimentoId, int registroInicial)
        {
            var list = DbConnection.Listar<MensagemMobileModel>(p => p.TipoConversa == TipoConversa.Suporte && p.ConversaId == 0 && p.AtendimentoId == atendimentoId && p.MeuStatus != TipoMensagemStatus.Apagada)
                .OrderByDescending(p => p.DataCriacao)
                .Skip(registroInicial)
                .Take(21)
                .ToList();

            if (list.Count() < 21)
            {
                await SicnronizarMensagensAtendimentoOnLine(atendimentoId);

                list = DbConnection.Listar<MensagemMobileModel>(p => p.TipoConversa == TipoConversa.Suporte && p.ConversaId == 0 && p.AtendimentoId == atendimentoId && p.MeuStatus != TipoMensagemStatus.Apagada)
                    .OrderByDescending(p => p.DataCriacao)
                    .Skip(registroInicial)
                    .Take(21)
                    .ToList();
            }

            // Ticket messages live in the support conversation with Id 0, so syncing conversation
            // 0 pulls new ticket messages.
            _ = Task.Factory.StartNew(new Func<Task<bool>>(() => SincronizarMensagems(0)));

            return ListarConfigurado(list);
        }

        #endregion

        #region [ ONLINE ]

        /// <summary>
        /// Fetches support conversations changed since dataAtualizacao, or all of them when it is
        /// null. Each one is inserted or updated locally and its messages synced one after another.
        /// Returns the server list, or an empty list when offline, on an API error, on an empty
        /// answer or on an exception.
        /// </summary>
        private async Task<List<ConversaMobileModel>> ListarConversasOnLine(DateTime? dataAtualizacao)
        {
            if (!await UnitOfWork.IsOnline())
                return new List<ConversaMobileModel>();

            try
            {
                // The date is rebuilt to whole seconds with an unspecified Kind: 10:15:30.750 is
                // sent as 10:15:30.
                var parametro = dataAtualizacao is null
                    ? new ParameterDateModel(null)
                    : new ParameterDateModel(new DateTime(dataAtualizacao.Value.Year, dataAtualizacao.Value.Month, dataAtualizacao.Value.Day, dataAtualizacao.Value.Hour, dataAtualizacao.Value.Minute, dataAtualizacao.Value.Second));

                var retorno = await PostApiReturn<ReturnListModel<ConversaMobileModel>>("Mensagem/ListarConversas", TipoAutorizacao.Quiosque, parametro);
                if (retorno.IsError || !retorno.List.Any())
                    return new List<ConversaMobileModel>();

                // Upsert rule: insert unknown conversations; update stored ones only when
                // DataAtualizacao differs; leave the rest untouched.
                foreach (var item in retorno.List)
                {
                    var mobile = ObterConversa(item.Tipo, item.Id);
                    if (mobile == null)
                        DbConnection.Inserir(item);
                    else if (mobile.DataAtualizacao != item.DataAtualizacao)
                    {
                        // CopiarPropriedades also copies the server object's IdInterno, so the
                        // local key is saved first and put back; without that the save would not
                        // target the stored row.
                        var idInterno = mobile.IdInterno;
                        CopiarPropriedades(item, mobile);
                        mobile.IdInterno = idInterno;
                        DbConnection.Salvar(mobile);
                    }

                    // Awaited per conversation, so the fetch takes as long as all the message
                    // syncs added together.
                    await SincronizarMensagems(item.Id);
                }
                return retorno.List;
            }
            catch (Exception ex)
            {
                GravaErro(this, "ListarConversasOnLine", ex);
                return new List<ConversaMobileModel>();
            }
        }

        /// <summary>
        /// Group version of ListarConversasOnLine. It does not sync messages per conversation: it
        /// runs one SincronizarMensagemsGrupo after the upserts. Observers get the raw server list,
        /// including deleted conversations.
        /// </summary>
        private async Task<List<ConversaMobileModel>> ListarConversasGrupoOnLine(DateTime? dataAtualizacao)
        {
            if (!await UnitOfWork.IsOnline())
                return new List<ConversaMobileModel>();

            try
            {
                var parametro = dataAtualizacao is null
                   ? new ParameterDateModel(null)
                   : new ParameterDateModel(new DateTime(dataAtualizacao.Value.Year, dataAtualizacao.Value.Month, dataAtualizacao.Value.Day, dataAtualizacao.Value.Hour, dataAtualizacao.Value.Minute, dataAtualizacao.Value.Second));

                var retorno = await PostApiReturn<ReturnListModel<ConversaMobileModel>>("Mensagem/ListarConversasGrupo", TipoAutorizacao.Quiosque, parametro);
                if (retorno.IsError || !retorno.List.Any())
                    return new List<ConversaMobileModel>();

                foreach (var item in retorno.List)
                {
                    var mobile = ObterConversa(item.Tipo, item.Id);
                    if (mobile == null)
                        DbConnection.Inserir(item);
                    else if (mobile.DataAtualizacao != item.DataAtualizacao)
                    {
                        var idInterno = mobile.IdInterno;
                        CopiarPropriedades(item, mobile);
                        mobile.IdInterno = idInterno;
                        DbConnection.Salvar(mobile);
                    }
                }
                // The notification uses the server objects as returned, before any local
                // configuration, and includes rows with Apagado set.
                NotificarObservadores(retorno.List);
                await SincronizarMensagemsGrupo();
                // The caller only gets conversations the server has not marked Apagado, while the
                // local table stores both kinds.
                return retorno.List.Where(p => !p.Apagado).ToList();
            }
            catch (Exception ex)
            {
                GravaErro(this, "ListarConversasGrupoOnLine", ex);
                return new List<ConversaMobileModel>();
            }
        }

        /// <summary>
        /// Pulls support messages for one conversation changed since data, truncated to whole
        /// seconds, or without a date when data is null. Each message is marked synced before
        /// saving, so it is not sent back by AtualizarStatus(). Returns the server list with
        /// attachments, oldest first.
        /// </summary>
        private async Task<List<MensagemMobileModel>> ListarMensagensOnLine(long conversaId, DateTime? data)
        {
            if (!await UnitOfWork.IsOnline())
                return new List<MensagemMobileModel>();

            try
            {
                var filtro = new ListConfigModel<ConversaMobileModel>();
                filtro.ObjectFilter.Id = conversaId;
                filtro.ObjectFilter.Tipo = TipoConversa.Suporte;
                if (data.HasValue)
                    filtro.DataSicronizacao = new DateTime(data.Value.Year, data.Value.Month, data.Value.Day, data.Value.Hour, data.Value.Minute, data.Value.Second);
                else
                    filtro.DataSicronizacao = null;

                var retorno = await PostApiReturn<ReturnListModel<MensagemMobileModel>>("Mensagem/ListarMensagens", TipoAutorizacao.Quiosque, filtro);
                if (retorno.IsError || !retorno.List.Any())
                    return new List<MensagemMobileModel>();

                foreach (var item in retorno.List)
                {
                    item.Sincronizado = true;
                    // A received message created within the last minute is stamped with the
                    // device's current time, so the local clock orders it. Example: device at
                    // 12:00:30 and server time 12:00:10 gives 12:00:30; one from 11:58 is kept as
                    // is.
                    if (item.Tipo == TipoMensagem.Recebida && item.DataCriacao > DateTime.UtcNow.AddMinutes(-1))
                        item.DataCriacao = DateTime.UtcNow;
                    // A sent message whose UsuarioStatus is above Enviada is not saved as it came.
                    // Instead, every stored sent message of the conversation with 0 < Id <=
                    // item.Id and a lower UsuarioStatus is raised to it. Example: item Id 50 at
                    // Lida and stored 48 Enviada, 49 Recebido, 52 Enviada give 48 and 49 at Lida,
                    // with 52 unchanged.
                    if (item.Tipo == TipoMensagem.Enviada && item.UsuarioStatus > TipoMensagemStatus.Enviada)
                    {
                        var listMensagensPassado = DbConnection.Listar<MensagemMobileModel>("SELECT * FROM MensagemMobileModel WHERE TipoConversa=? and ConversaId=? and Tipo=? and UsuarioStatus<? and Id<=? and Id >0", item.TipoConversa, item.ConversaId, TipoMensagem.Enviada, item.UsuarioStatus, item.Id);
                        foreach (var mensagemPassado in listMensagensPassado)
                        {
                            mensagemPassado.UsuarioStatus = item.UsuarioStatus;
                            DbConnection.Salvar(mensagemPassado);
                            NotificarObservadores(mensagemPassado);
                        }
                    }
                    else
                        DbConnection.Salvar(item);

                    // The attachment is inserted when missing and re-saved when its
                    // DataAtualizacao differs from the server's, so unchanged attachments are not
                    // rewritten.
                    if (item.AnexoId != null)
                    {
                        var a = DbConnection.Obter<AnexoModel>(item.AnexoId.Value);
                        if (a == null)
                            DbConnection.Inserir(item.Anexo);
                        else if (a.DataAtualizacao != item.Anexo.DataAtualizacao)
                            DbConnection.Salvar(item.Anexo);
                    }
                }

                // Only the newest received message not yet at Recebida is marked.
                // AtualizarStatus(msg) then raises every older received message of that
                // conversation to Recebida and starts a background push, so one receipt covers the
                // whole batch.
                var primeira = retorno.List.OrderByDescending(p => p.DataCriacao).FirstOrDefault(p => p.Tipo == TipoMensagem.Recebida && p.MeuStatus < TipoMensagemStatus.Recebida);
                if (primeira != null)
                {
                    primeira.MeuStatus = TipoMensagemStatus.Recebida;
                    AtualizarStatus(primeira);
                }

                return ListarConfigurado(retorno.List);
            }
            catch (Exception ex)
            {
                GravaErro(this, "ListarMensagensOnLine", ex);
                return new List<MensagemMobileModel>();
            }
        }

        /// <summary>
        /// Group version of ListarMensagensOnLine. It asks for all group messages, with
        /// conversation Id 0 and Tipo Grupo, rather than for one conversation.
        /// </summary>
        private async Task<List<MensagemMobileModel>> ListarMensagensGrupoOnLine(DateTime? data)
        {
            if (!await UnitOfWork.IsOnline())
                return new List<MensagemMobileModel>();

            try
            {
                var filtro = new ListConfigModel<ConversaMobileModel>();
                filtro.ObjectFilter.Id = 0;
                filtro.ObjectFilter.Tipo = TipoConversa.Grupo;
                if (data.HasValue)
                    filtro.DataSicronizacao = new DateTime(data.Value.Year, data.Value.Month, data.Value.Day, data.Value.Hour, data.Value.Minute, data.Value.Second);
                else
                    filtro.DataSicronizacao = DateTime.Today.AddDays(-3);

                var retorno = await PostApiReturn<ReturnListModel<MensagemMobileModel>>("Mensagem/ListarMensagens", TipoAutorizacao.Quiosque, filtro);
                if (retorno.IsError || !retorno.List.Any())
                    return new List<MensagemMobileModel>();

                foreach (var item in retorno.List)
                {
                    item.Sincronizado = true;
                    if (item.Tipo == TipoMensagem.Recebida && item.DataCriacao > DateTime.UtcNow.AddMinutes(-1))
                        item.DataCriacao = DateTime.UtcNow;
                    // With no sync point, every message is saved as it came and no status
                    // propagation runs.
                    if (data != null && item.Tipo == TipoMensagem.Enviada && item.UsuarioStatus > TipoMensagemStatus.Enviada)
                    {
                        var listMensagensPassado = DbConnection.Listar<MensagemMobileModel>("SELECT * FROM MensagemMobileModel WHERE TipoConversa=? and ConversaId=? and Tipo=? and UsuarioStatus<? and Id<=? and Id >0", item.TipoConversa, item.ConversaId, TipoMensagem.Enviada, item.UsuarioStatus, item.Id);
                        foreach (var mensagemPassado in listMensagensPassado)
                        {
                            mensagemPassado.UsuarioStatus = item.UsuarioStatus;
                            DbConnection.Salvar(mensagemPassado);
                            NotificarObservadores(Configurar(mensagemPassado));
                        }
                    }
                    else
                        DbConnection.Salvar(item);

                    if (item.AnexoId != null)
                    {
                        var a = DbConnection.Obter<AnexoModel>(item.AnexoId.Value);
                        if (a == null)
                            DbConnection.Inserir(item.Anexo);
                        else if (a.DataAtualizacao != item.Anexo.DataAtualizacao)
                            DbConnection.Salvar(item.Anexo);
                    }
                }

                var primeira = retorno.List.OrderByDescending(p => p.DataCriacao).FirstOrDefault(p => p.Tipo == TipoMensagem.Recebida && p.MeuStatus < TipoMensagemStatus.Recebida);
                if (primeira != null)
                {
                    primeira.MeuStatus = TipoMensagemStatus.Recebida;
                    AtualizarStatus(primeira);
                }

                return ListarConfigurado(retorno.List);
            }
            catch (Exception ex)
            {
                GravaErro(this, "ListarMensagensGrupoOnLine", ex);
                return new List<MensagemMobileModel>();
            }
        }

        /// <summary>
        /// Fetches older messages for a conversation, using the creation time of the oldest stored
        /// message as cursor, with deleted ones included. With an empty conversation the cursor is
        /// null. All returned messages are saved as synced without the sent-status propagation of
        /// ListarMensagensOnLine. Returns an empty list when offline, on an error or when nothing
        /// comes back.
        /// </summary>
        private async Task<List<MensagemMobileModel>> SicnronizarMensagensHistoricoOnLine(TipoConversa tipo, long conversaId)
        {
            if (!await UnitOfWork.IsOnline())
                return new List<MensagemMobileModel>();

            try
            {
                // Oldest by DataCriacao, so each call moves the cursor further back after the
                // previous page has been saved.
                var mensagem = DbConnection.Listar<MensagemMobileModel>("SELECT * FROM MensagemMobileModel WHERE TipoConversa=? and ConversaId=? ORDER BY DataCriacao ASC LIMIT 1", tipo, conversaId).FirstOrDefault();
                var filtro = new ListConfigModel<ConversaMobileModel>();
                filtro.ObjectFilter.Id = conversaId;
                filtro.ObjectFilter.Tipo = tipo;
                if (mensagem != null)
                    filtro.DataSicronizacao = new DateTime(mensagem.DataCriacao.Value.Year, mensagem.DataCriacao.Value.Month, mensagem.DataCriacao.Value.Day, mensagem.DataCriacao.Value.Hour, mensagem.DataCriacao.Value.Minute, mensagem.DataCriacao.Value.Second);
                else
                    filtro.DataSicronizacao = null;
                // Page size 21 matches the local page size in ListarMensagensHistorico, so one
                // short local page asks for one server page.
                filtro.RecordsPerPage = 21;

                var retorno = await PostApiReturn<ReturnListModel<MensagemMobileModel>>("Mensagem/ListarMensagensHistorico", TipoAutorizacao.Quiosque, filtro);
                if (retorno.IsError || !retorno.List.Any())
                    return new List<MensagemMobileModel>();

                foreach (var item in retorno.List)
                {
                    item.Sincronizado = true;
                    DbConnection.Salvar(item);
                    if (item.AnexoId != null)
                    {
                        var a = DbConnection.Obter<AnexoModel>(item.AnexoId.Value);
                        if (a == null)
                            DbConnection.Salvar(item.Anexo);
                        else if (a.DataAtualizacao != item.Anexo.DataAtualizacao)
                            DbConnection.Salvar(item.Anexo);
                    }
                }

                var primeira = retorno.List.OrderByDescending(p => p.DataCriacao).FirstOrDefault(p => p.Tipo == TipoMensagem.Recebida && p.MeuStatus < TipoMensagemStatus.Recebida);
                if (primeira != null)
                {
                    primeira.MeuStatus = TipoMensagemStatus.Recebida;
                    AtualizarStatus(primeira);
                }
                return ListarConfigurado(retorno.List);
            }
            catch (Exception ex)
            {
                GravaErro(this, "ListarConversas", ex);
                return new List<MensagemMobileModel>();
            }
        }

        /// <summary>
        /// Ticket version of the history fetch. Its cursor is the oldest stored message of the
        /// ticket, and it returns nothing: ListarMensagensAtendimentoHistorico re-reads the
        /// database afterwards.
        /// </summary>
        private async Task SicnronizarMensagensAtendimentoOnLine(long atendimentoId)
        {
            if (!await UnitOfWork.IsOnline())
                return;

            try
            {
                // Ticket messages are support rows with ConversaId 0, so the ticket's own id goes
                // only into the AtendimentoId filter.
                var mensagem = DbConnection.Listar<MensagemMobileModel>("SELECT * FROM MensagemMobileModel WHERE TipoConversa=? and ConversaId=? and AtendimentoId=? ORDER BY DataCriacao ASC LIMIT 1", TipoConversa.Suporte, 0, atendimentoId).FirstOrDefault();
                var filtro = new ListConfigModel<AtendimentoModel>();
                filtro.ObjectFilter.Id = atendimentoId;
                if (mensagem != null)
                    filtro.DataSicronizacao = new DateTime(mensagem.DataCriacao.Value.Year, mensagem.DataCriacao.Value.Month, mensagem.DataCriacao.Value.Day, mensagem.DataCriacao.Value.Hour, mensagem.DataCriacao.Value.Minute, mensagem.DataCriacao.Value.Second);
                else
                    filtro.DataSicronizacao = null;
                filtro.RecordsPerPage = 21;

                var retorno = await PostApiReturn<ReturnListModel<MensagemMobileModel>>("Mensagem/ListarMensagensAtendimento", TipoAutorizacao.Quiosque, filtro);
                if (retorno.IsError || !retorno.List.Any())
                    return;

                foreach (var item in retorno.List)
                {
                    item.Sincronizado = true;
                    DbConnection.Salvar(item);
                    if (item.AnexoId != null)
                    {
                        var a = DbConnection.Obter<AnexoModel>(item.AnexoId.Value);
                        if (a == null)
                            DbConnection.Salvar(item.Anexo);
                        else if (a.DataAtualizacao != item.Anexo.DataAtualizacao)
                            DbConnection.Salvar(item.Anexo);
                    }
                }

                var primeira = retorno.List.OrderByDescending(p => p.DataCriacao).FirstOrDefault(p => p.Tipo == TipoMensagem.Recebida && p.MeuStatus < TipoMensagemStatus.Recebida);
                if (primeira != null)
                {
                    primeira.MeuStatus = TipoMensagemStatus.Recebida;
                    AtualizarStatus(primeira);
                }
            }
            catch (Exception ex)
            {
                GravaErro(this, "ListarConversas", ex);
            }
        }

        #endregion

        /// <summary>
        /// Running flags for the two conversation syncs, shared by every instance and cleared in
        /// each method's finally block.
        /// </summary>
        internal static bool SincronizandoConversa = false;
        internal static bool SincronizandoGrupo = false;

        /// <summary>
        /// Pushes status changes first and aborts on false, which also covers being offline. It
        /// then uses the newest DataAtualizacao among all stored support conversations as cursor,
        /// fetches changes and notifies when notificar is true. A second call made while one runs
        /// waits up to 10 seconds and then returns false.
        /// </summary>
        public async Task<bool> SincronizarConversas(bool notificar = true)
        {        
            var now = DateTime.UtcNow;
            while (SincronizandoConversa)
            {
                if (now.AddSeconds(10) <= DateTime.UtcNow)
                {
                    SincronizandoConversa = false;
                    return false;
                }

                await Task.Delay(200);
            }

            SincronizandoConversa = true;

            try
            {
                // Statuses go up before anything is pulled, so a pull does not overwrite local
                // read marks that the server has not seen yet.
                if (!await AtualizarStatus())
                    return false;

                // The cursor query has no Apagado or Id filter, so deleted conversations and
                // conversation 0 can supply the sync point.
                var model = DbConnection.Listar<ConversaMobileModel>("SELECT * FROM ConversaMobileModel WHERE Tipo=? ORDER BY DataAtualizacao DESC LIMIT 1", TipoConversa.Suporte).FirstOrDefault();
                var lista = await ListarConversasOnLine(model?.DataAtualizacao);
                // ListarConversasOnLine has already synced each returned conversation's messages,
                // so this loop syncs them a second time.
                foreach (var item in lista)
                    await SincronizarMensagems(item.Id);

                if (notificar)
                    NotificarObservadores(ListarConfigurado(lista));
                return true;
            }
            catch (Exception ex)
            {
                GravaErro(this, "SincronizarConversas", ex);
                return false;
            }
            finally
            {
                SincronizandoConversa = false;
            }
        }

        /// <summary>
        /// Runs a group sync without its own notification, then notifies with every group
        /// conversation having a message updated after dataAtualizacao. The bool result of the sync
        /// is not checked, so observers are notified even when it fails.
        /// </summary>
        public async Task SincronizarConversasGrupo(DateTime dataAtualizacao)
        {
            await SincronizarConversasGrupo(false);
            var lista = DbConnection.Listar<ConversaMobileModel>("SELECT DISTINCT C.* FROM ConversaMobileModel C INNER JOIN MensagemMobileModel M ON M.ConversaId = C.Id and M.TipoConversa = C.Tipo where C.Tipo=? and M.DataAtualizacao>?", TipoConversa.Grupo, dataAtualizacao).ToList();
            NotificarObservadores(ListarConfigurado(lista));
        }

        /// <summary>
        /// Group version of SincronizarConversas(bool). It also checks connectivity itself, and
        /// after fetching conversations it runs SincronizarMensagemsGrupo.
        /// ListarConversasGrupoOnLine has already run that once.
        /// </summary>
        public async Task<bool> SincronizarConversasGrupo(bool notificar = true)
        {
            var now = DateTime.UtcNow;
            while (SincronizandoGrupo)
            {
                if (now.AddSeconds(10) <= DateTime.UtcNow)
                {
                    SincronizandoGrupo = false;
                    return false;
                }

                await Task.Delay(200);
            }

            SincronizandoGrupo = true;

            try
            {
                if (!await UnitOfWork.IsOnline())
                    return false;

                if (!await AtualizarStatus())
                    return false;

                // Like the support version, the cursor comes from any stored group conversation,
                // deleted ones included.
                var grupo = DbConnection.Listar<ConversaMobileModel>("SELECT * FROM ConversaMobileModel WHERE Tipo=? ORDER BY DataAtualizacao DESC LIMIT 1", TipoConversa.Grupo).FirstOrDefault();
                var lista = await ListarConversasGrupoOnLine(grupo?.DataAtualizacao);
                await SincronizarMensagemsGrupo();

                if (notificar)
                    NotificarObservadores(ListarConfigurado(lista));

                return true;
            }
            catch (Exception ex)
            {
                GravaErro(this, "SincronizarConversasGrupo", ex);
                return false;
            }
            finally
            {
                SincronizandoGrupo = false;
            }
        }

        /// <summary>
        /// Runs the full chain for one support conversation in a fixed order: send pending
        /// messages, push statuses, then pull. Any step that returns false stops the chain and
        /// returns false, so a failed send also blocks receiving.
        /// </summary>
        public async Task<bool> SincronizarMensagems(long conversaId)
        {
            if (!await UnitOfWork.IsOnline())
                return false;

            try
            {
                // Sending comes first, so messages that are still pending get server ids before
                // the pull uses the highest server-known data as cursor.
                if (!await EnviarMensagens())
                    return false;

                if (!await AtualizarStatus())
                    return false;

                // The cursor ignores pending rows (Id > 0) and rows with EnviadoPorPush set,
                // taking the newest DataAtualizacao among the rest.
                var mensagem = DbConnection.Listar<MensagemMobileModel>("SELECT * FROM MensagemMobileModel WHERE TipoConversa=? and ConversaId=? and Id > 0 and EnviadoPorPush=0 ORDER BY DataAtualizacao DESC LIMIT 1", TipoConversa.Suporte, conversaId).FirstOrDefault();
                // With no sync point, the first history page is fetched.
                var lista = mensagem?.DataAtualizacao != null ? await ListarMensagensOnLine(conversaId, mensagem.DataAtualizacao) : await SicnronizarMensagensHistoricoOnLine(TipoConversa.Suporte, conversaId);
                // Both fetch methods mark every returned message Sincronizado, so the list
                // overload of NotificarObservadores never calls UnitOfWork.NotificarMensagem for
                // them.
                if (!lista.Any())
                    return true;

                NotificarObservadores(lista);
                return true;
            }
            catch (Exception ex)
            {
                GravaErro(this, "SincronizarMensagems", ex);
                return false;
            }
        }

        /// <summary>
        /// Group version of SincronizarMensagems with the same send, push, pull order. Its cursor
        /// is taken across all group conversations together.
        /// </summary>
        public async Task<bool> SincronizarMensagemsGrupo()
        {
            if (!await UnitOfWork.IsOnline())
                return false;

            try
            {
                if (!await EnviarMensagens())
                    return false;

                if (!await AtualizarStatus())
                    return false;

                // With no stored server-known group message, null is passed and the fetch falls
                // back to the last three days.
                var mensagem = DbConnection.Listar<MensagemMobileModel>("SELECT * FROM MensagemMobileModel WHERE TipoConversa=? and Id > 0 and EnviadoPorPush=0 ORDER BY DataAtualizacao DESC LIMIT 1", TipoConversa.Grupo).FirstOrDefault();
                var lista = mensagem?.DataAtualizacao != null ? await ListarMensagensGrupoOnLine(mensagem.DataAtualizacao) : await ListarMensagensGrupoOnLine(null);
                if (!lista.Any())
                    return true;

                NotificarObservadores(ListarConfigurado(lista));
                return true;
            }
            catch (Exception ex)
            {
                GravaErro(this, "SincronizarMensagems", ex);
                return false;
            }
        }

        /// <summary>
        /// Contains uses the observer's equality, so registering the same observer twice keeps a
        /// single entry and it is notified once.
        /// </summary>
        public static void RegistrarObservador(IMensagemObserver o)
        {
            lock (Lock)
            {
                if (!Observadores.Contains(o))
                    Observadores.Add(o);
            }
        }

        public static void RemoverObservador(IMensagemObserver o)
        {
            lock (Lock)
            {
                if (Observadores.Contains(o))
                    Observadores.Remove(o);
            }
        }

        /// <summary>
        /// async void: the caller continues at once and gets no exceptions from this method. After
        /// a 100 ms delay each observer receives the model as it is then, so changes made to the
        /// object during the delay are included.
        /// </summary>
        internal async void NotificarObservadores(ConversaMobileModel model)
        {
            // The delay lets the caller finish its current step before observers run.
            await Task.Delay(100);

            lock (Lock)
            {
                // Each observer call has its own empty catch, so one failing observer does not
                // stop the others from being notified.
                foreach (var o in Observadores)
                    try
                    {
                        o.UpdateItem(model);
                    }
                    catch
                    {
                    }
            }
        }

        internal async void NotificarObservadores(MensagemMobileModel model)
        {
            await Task.Delay(100);

            lock (Lock)
            {
                foreach (var o in Observadores)
                    try
                    {
                        o.UpdateItem(model);
                    }
                    catch
                    {
                    }
            }
        }

        internal async void NotificarObservadores(IList<ConversaMobileModel> lista)
        {
            await Task.Delay(100);

            lock (Lock)
            {
                foreach (var o in Observadores)
                    try
                    {
                        o.UpdateList(lista);
                    }
                    catch
                    {
                    }
            }
        }

        /// <summary>
        /// Before the observers run, each received message below Lida that is not yet synced raises
        /// UnitOfWork.NotificarMensagem; null entries are skipped.
        /// </summary>
        internal async void NotificarObservadores(IList<MensagemMobileModel> lista)
        {
            await Task.Delay(100);

            lock (Lock)
            {
                // Runs inside the lock, so these notifications and the observer updates for one
                // list are not interleaved with another notification made through these methods.
                foreach (var c in lista)
                    if (c != null && c.Tipo == TipoMensagem.Recebida && c.MeuStatus < TipoMensagemStatus.Lida && !c.Sincronizado)
                        UnitOfWork.NotificarMensagem(c);


                foreach (var o in Observadores)
                    try
                    {
                        o.UpdateList(lista);
                    }
                    catch
                    {
                    }
            }
        }

        #region [ PRIVATE METHODS ]

        /// <summary>
        /// Returns null for null input. The attachment is loaded through a new AnexoMobileService
        /// only when AnexoId is set and Anexo is still empty, so rows already filled cost no query.
        /// </summary>
        private MensagemMobileModel Configurar(MensagemMobileModel item)
        {
            if (item == null)
                return null;

            if (item.AnexoId != null && item.Anexo == null)
                item.Anexo = new AnexoMobileService(UnitOfWork).ObterAnexo(item.AnexoId.Value);

            return item;
        }

        /// <summary>
        /// Each call runs two queries, so configuring N conversations runs 2N queries.
        /// </summary>
        private ConversaMobileModel Configurar(ConversaMobileModel conversa)
        {
            if (conversa == null)
                return null;

            conversa.UltimaMensagem = ObterUltimaMensagem(conversa.Tipo, conversa.Id);
            conversa.TotalMensagensNaoLidas = ObterMensagensNaoLidas(conversa.Tipo, conversa.Id);
            return conversa;
        }

        /// <summary>
        /// Configures each conversation in place and returns a new list ordered by last message
        /// creation time, newest first, then by DataAtualizacao. Conversations without a last
        /// message have a null key, and a descending sort puts null last, so they sit at the
        /// bottom.
        /// </summary>
        private List<ConversaMobileModel> ListarConfigurado(List<ConversaMobileModel> lista)
        {
            foreach (var l in lista)
                Configurar(l);
            // Example: A with last message at 10:00, B at 09:00 and C with none gives A, B, C; C
            // is placed only by DataAtualizacao among other conversations without messages.
            return lista.OrderByDescending(p => p.UltimaMensagem?.DataCriacao).ThenByDescending(p => p.DataAtualizacao).ToList();
        }

        /// <summary>
        /// Only messages with an AnexoId go through Configurar. The result is ordered oldest first
        /// by DataCriacao, whatever order the input had.
        /// </summary>
        private List<MensagemMobileModel> ListarConfigurado(List<MensagemMobileModel> lista)
        {
            foreach (var l in lista.Where(p => p.AnexoId != null))
                Configurar(l);
            return lista.OrderBy(p => p.DataCriacao).ToList();
        }

        #endregion

        #region [ MENSAGEM ]

        /// <summary>
        /// Support version of SincronizarConversasGrupo(DateTime). It syncs without notifying and
        /// then announces the support conversations with messages updated after dataAtualizacao,
        /// whether or not the sync succeeded.
        /// </summary>
        public async Task SincronizarConversas(DateTime dataAtualizacao)
        {
            await SincronizarConversas(false);
            var lista = DbConnection.Listar<ConversaMobileModel>("SELECT DISTINCT C.* FROM ConversaMobileModel C INNER JOIN MensagemMobileModel M ON M.ConversaId = C.Id and M.TipoConversa = C.Tipo where C.Tipo=? and M.DataAtualizacao>?", TipoConversa.Suporte, dataAtualizacao).ToList();
            NotificarObservadores(ListarConfigurado(lista));
        }

        /// <summary>
        /// Returns the support conversation with Id 0, which holds ticket messages. It is created
        /// on first use from the company's name and photo obtained through
        /// EmpresaMobileService.Obter(true). An existing row is returned as ObterConversa
        /// configured it.
        /// </summary>
        public async Task<ConversaMobileModel> ObterAtendimento()
        {
            var conversa = ObterConversa(TipoConversa.Suporte, 0);
            if (conversa == null)
            {
                EmpresaMobileModel empresa;
                using (var servico = new EmpresaMobileService(UnitOfWork))
                    empresa = await servico.Obter(true);
                conversa = new ConversaMobileModel
                {
                    Tipo = Models.TipoConversa.Suporte,
                    Id = 0,
                    Titulo = empresa.Nome,
                    Foto = empresa.Foto,
                    OnLine = true,
                    DataAtualizacao = DateTime.UtcNow,
                };
                // After the insert the row is read back through ObterConversa, so the returned
                // object has its stored IdInterno, last message and unread count.
                DbConnection.Inserir(conversa);
                conversa = ObterConversa(conversa.Tipo, conversa.Id);
                NotificarObservadores(Configurar(conversa));
            }

            return conversa;
        }

        /// <summary>
        /// Returns the existing support conversation whose Id is the user's Id, or creates one from
        /// the user's name, photo, online flag and update time. A repeated call returns the stored
        /// row rather than inserting a duplicate.
        /// </summary>
        public async Task<ConversaMobileModel> CriarConversa(UsuarioMobileModel user)
        {
            var model = ObterConversa(TipoConversa.Suporte, user.Id);

            if (model == null)
            {
                model = new ConversaMobileModel
                {
                    Tipo = TipoConversa.Suporte,
                    Id = user.Id,
                    Titulo = user.Nome,
                    Foto = user.FotoMobile,
                    OnLine = user.OnLine,
                    DataAtualizacao = user.DataAtualizacao,
                };
                DbConnection.Inserir(model);

                model = ObterConversa(model.Tipo, model.Id);
                NotificarObservadores(Configurar(model));
            }

            return model;
        }

        /// <summary>
        /// Same as the overload above for a CompromissoUsuarioMobileModel, except that OnLine
        /// starts false. It notifies with the row read back by ObterConversa, which is already
        /// configured.
        /// </summary>
        public async Task<ConversaMobileModel> CriarConversa(CompromissoUsuarioMobileModel user)
        {
            var model = ObterConversa(TipoConversa.Suporte, user.Id);

            if (model == null)
            {
                model = new ConversaMobileModel
                {
                    Tipo = TipoConversa.Suporte,
                    Id = user.Id,
                    Titulo = user.Nome,
                    Foto = user.Foto,
                    OnLine = false,
                    DataAtualizacao = user.DataAtualizacao,
                };
                DbConnection.Inserir(model);

                model = ObterConversa(model.Tipo, model.Id);
                NotificarObservadores(model);
            }

            return model;
        }

        /// <summary>
        /// Keyed by UsuarioFavoritoId rather than by a user Id, so the conversation matches the one
        /// CriarConversa(UsuarioMobileModel) would create for that user id.
        /// </summary>
        public async Task<ConversaMobileModel> CriarConversa(UsuarioFavoritoModel favorito)
        {
            var model = ObterConversa(TipoConversa.Suporte, favorito.UsuarioFavoritoId);

            if (model == null)
            {
                model = new ConversaMobileModel
                {
                    Tipo = TipoConversa.Suporte,
                    Id = favorito.UsuarioFavoritoId,
                    Titulo = favorito.Nome,
                    Foto = favorito.Foto,
                    OnLine = false,
                    DataAtualizacao = favorito.DataAtualizacao,
                };
                DbConnection.Inserir(model);
                model = ObterConversa(model.Tipo, model.Id);
                NotificarObservadores(model);
            }

            return model;
        }

        /// <summary>
        /// Stores the new message at once and leaves sending to EnviarMensagens, which is started
        /// without being awaited. The method returns before any server call. When offline, the row
        /// stays in Enviando and is picked up by a later EnviarMensagens run in the sync chain.
        /// </summary>
        public async Task EnviarMensagem(TipoConversa tipo, long connversaId, string mensagem, long? anexoId = null)
        {
            var idInterno = ObterProximoIdInterno();

            // Id is the negated IdInterno, for example IdInterno 7 gives Id -7. That keeps the row
            // out of every Id > 0 query until the server copy replaces it. Both statuses start at
            // Enviando, which is what EnviarMensagens selects.
            var msg = new MensagemMobileModel
            {
                Id = idInterno * -1,
                TipoConversa = tipo,
                ConversaId = connversaId,
                MeuStatus = TipoMensagemStatus.Enviando,
                UsuarioStatus = TipoMensagemStatus.Enviando,
                Tipo = TipoMensagem.Enviada,
                IdInterno = idInterno,
                AnexoId = anexoId,
                Texto = mensagem,
                DataCriacao = DateTime.UtcNow,
                DataAtualizacao = DateTime.MinValue,
                Sincronizado = false,
            };
            // The row must be saved before EnviarMensagens runs, because that method reads pending
            // messages from the database, not from this object.
            DbConnection.Salvar(msg);
            NotificarObservadores(Configurar(msg));
            // Not awaited, so a send that is already running or times out does not hold up the
            // caller.
            EnviarMensagens();
        }

        /// <summary>
        /// Ticket version of EnviarMensagem. The message goes to support conversation 0 and is tied
        /// to the ticket by AtendimentoId; the send flow is the same.
        /// </summary>
        public async Task EnviarMensagem(long atendimentoId, string mensagem, long? anexoId = null)
        {
            var idInterno = ObterProximoIdInterno();

            var msg = new MensagemMobileModel
            {
                Id = idInterno * -1,
                TipoConversa = TipoConversa.Suporte,
                ConversaId = 0,
                AtendimentoId = atendimentoId,
                MeuStatus = TipoMensagemStatus.Enviando,
                UsuarioStatus = TipoMensagemStatus.Enviando,
                Tipo = TipoMensagem.Enviada,
                IdInterno = idInterno,
                AnexoId = anexoId,
                Texto = mensagem,
                DataCriacao = DateTime.UtcNow,
                DataAtualizacao = DateTime.MinValue,
                Sincronizado = false,
            };
            DbConnection.Salvar(msg);
            NotificarObservadores(Configurar(msg));
            EnviarMensagens();
        }

        #endregion

        #region [ ANEXO ]

        /// <summary>
        /// Uploads the attachment and saves the server's returned entity locally before returning
        /// it. Returns null when offline, on an API error or on an exception, which GravaErro logs.
        /// </summary>
        public async Task<AnexoModel> EnviarAnexo(AnexoModel anexo)
        {
            try
            {
                if (!await UnitOfWork.IsOnline())
                    return null;

                var retorno = await PostApiReturn<ReturnModel<AnexoModel>>("Mensagem/EnviarAnexo", TipoAutorizacao.Quiosque, anexo);
                if (retorno.IsError)
                {
                    return null;
                }
                else if (!retorno.IsError)
                {
                    DbConnection.Salvar(retorno.Entity);
                    return retorno.Entity;
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                GravaErro(this, "EnviarAnexo", ex);
            }

            return null;
        }
        #endregion

        #endregion
    }
}
