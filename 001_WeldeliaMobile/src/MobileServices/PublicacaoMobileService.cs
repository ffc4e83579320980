using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices.Base;
using Weldelia.Mobile.MobileServices.Interfaces;
using Weldelia.Models;
using Weldelia.Models.Base;
using Weldelia.Models.Publicacao;

namespace Weldelia.Mobile.MobileServices
{
    /// <summary>
    /// Keeps the publications feed, the user's reaction to each post and the comments in the
    /// local database, syncs them with the server and pushes every change to the registered
    /// screens. A post's attachment and the user's reaction are stored in their own tables.
    /// </summary>
    public class PublicacaoMobileService : BaseMobileService
    {
        public PublicacaoMobileService(IUnitOfWork sqLite) : base(sqLite)
        {
            TableCreate(typeof(PublicacaoMobileModel));
            TableCreate(typeof(PublicacaoUsuarioModel));
            TableCreate(typeof(PublicacaoComentarioModel));
            TableCreate(typeof(AnexoModel));
        }

        #region Obter
        public async Task<PublicacaoMobileModel> Obter(long id)
        {
            var publicacao = DbConnection.Obter<PublicacaoMobileModel>(id);
            if (publicacao == null && await UnitOfWork.IsOnline())
            {
                try
                {
                    var response = await GetApiReturn<ReturnModel<PublicacaoMobileModel>>("Publicacao/Obter", TipoAutorizacao.Usuario, id);
                    if (!response.IsError && response.Entity != null)
                        SalvarLocal(response.Entity);
                }
                catch (Exception e)
                {
                    GravaErro(this, "Obter", e);
                }
                publicacao = DbConnection.Obter<PublicacaoMobileModel>(id);
            }
            return publicacao == null ? null : Completar(publicacao);
        }

        /// <summary>
        /// Attaches the stored attachment (an empty one of type Nenhum when the post has none, as
        /// the feed's cell reads its type) and the user's reaction; a post the user never reacted
        /// to gets an empty reaction.
        /// </summary>
        private PublicacaoMobileModel Completar(PublicacaoMobileModel publicacao)
        {
            publicacao.Anexo = publicacao.AnexoId != null
                ? DbConnection.Obter<AnexoModel>(publicacao.AnexoId)
                : new AnexoModel { TipoAnexo = TipoAnexo.Nenhum };
            var usuarioId = Sessao?.UserId ?? 0;
            publicacao.MeuStatus = DbConnection.Obter<PublicacaoUsuarioModel>(p => p.PublicacaoId == publicacao.Id && p.Id == usuarioId)
                ?? new PublicacaoUsuarioModel { Id = usuarioId, PublicacaoId = publicacao.Id, Sincronizado = true };
            return publicacao;
        }
        #endregion Obter

        #region Salvar
        /// <summary>Stores a post that arrived by a notification and tells the screens.</summary>
        public void Salvar(PublicacaoMobileModel publicacao)
        {
            SalvarLocal(publicacao);
            NotificarObservadores(Completar(publicacao));
        }

        /// <summary>Stores a post's new totals and tells the screens.</summary>
        public void AtualizarPublicacao(PublicacaoMobileModel publicacao)
        {
            DbConnection.Salvar(publicacao);
            NotificarObservadores(publicacao);
        }

        private void SalvarLocal(PublicacaoMobileModel publicacao)
        {
            DbConnection.Salvar(publicacao);
            if (publicacao.Anexo != null)
                DbConnection.Salvar(publicacao.Anexo);
            if (publicacao.MeuStatus != null)
            {
                var local = DbConnection.Obter<PublicacaoUsuarioModel>(p => p.PublicacaoId == publicacao.Id && p.Id == publicacao.MeuStatus.Id);
                // A reaction not yet sent is kept over the server's copy.
                if (local == null || local.Sincronizado)
                {
                    publicacao.MeuStatus.IdInterno = local?.IdInterno ?? 0;
                    publicacao.MeuStatus.Sincronizado = true;
                    if (local == null)
                        DbConnection.Inserir(publicacao.MeuStatus);
                    else
                        DbConnection.Salvar(publicacao.MeuStatus);
                }
            }
        }
        #endregion Salvar

        #region Comentarios (CRUD)
        public async Task<bool> EnviarComentario(long publicacaoId, string texto)
        {
            if (!await UnitOfWork.IsOnline())
                return false;

            try
            {
                var model = new PublicacaoComentarioModel { PublicacaoId = publicacaoId, UsuarioId = Sessao.UserId, Texto = texto };
                var response = await PostApiReturn<ReturnBooleanModel>("Publicacao/EnviarComentario", TipoAutorizacao.Usuario, model);
                if (response.IsError || !response.Result)
                    return false;

                var publicacao = DbConnection.Obter<PublicacaoMobileModel>(publicacaoId);
                if (publicacao != null)
                {
                    publicacao.TotalComentarios++;
                    AtualizarPublicacao(publicacao);
                }
                await SincronizarComentarios(publicacaoId);
                return true;
            }
            catch (Exception e)
            {
                GravaErro(this, "EnviarComentario", e);
                return false;
            }
        }

        public async Task RemoverComentario(PublicacaoComentarioModel comentario)
        {
            if (!await UnitOfWork.IsOnline())
                return;

            try
            {
                var response = await PostApiReturn<ReturnBooleanModel>("Publicacao/RemoverComentario", TipoAutorizacao.Usuario, new ParameterIdModel(comentario.Id));
                if (response.IsError || !response.Result)
                    return;

                DbConnection.Remover<PublicacaoComentarioModel>(comentario.Id);
                var publicacao = DbConnection.Obter<PublicacaoMobileModel>(comentario.PublicacaoId);
                if (publicacao != null)
                {
                    publicacao.TotalComentarios--;
                    AtualizarPublicacao(publicacao);
                }
            }
            catch (Exception e)
            {
                GravaErro(this, "RemoverComentario", e);
            }
        }
        #endregion Comentarios (CRUD)

        #region Status
        /// <summary>
        /// Stores the user's reaction and the post's totals as the caller set them, tells the
        /// screens, then sends every reaction not yet sent without blocking the caller.
        /// </summary>
        public void AtualizarStatus(PublicacaoMobileModel publicacao)
        {
            try
            {
                publicacao.MeuStatus.Sincronizado = false;
                publicacao.MeuStatus.DataAtualizacao = DateTime.UtcNow;
                if (publicacao.MeuStatus.IdInterno == 0)
                    DbConnection.Inserir(publicacao.MeuStatus);
                else
                    DbConnection.Salvar(publicacao.MeuStatus);
                AtualizarPublicacao(publicacao);

                Task.Factory.StartNew(() => AtualizarStatus());
            }
            catch (Exception e)
            {
                GravaErro(this, "AtualizarStatus", e);
            }
        }

        /// <summary>
        /// Sends every reaction still marked unsynced in one request; true when nothing is left
        /// to send.
        /// </summary>
        private async Task<bool> AtualizarStatus()
        {
            if (!await UnitOfWork.IsOnline())
                return false;

            try
            {
                var listaAlterada = DbConnection.Listar<PublicacaoUsuarioModel>(p => p.Sincronizado == false);
                if (!listaAlterada.Any())
                    return true;

                var response = await PostApiReturn<ReturnBooleanModel>("Publicacao/AtualizarStatus", TipoAutorizacao.Usuario, listaAlterada);
                if (response.IsError || !response.Result)
                    return false;

                foreach (var item in listaAlterada)
                    item.Sincronizado = true;
                DbConnection.SalvarLista(listaAlterada);
                return true;
            }
            catch (Exception e)
            {
                GravaErro(this, "AtualizarStatus", e);
                return false;
            }
        }
        #endregion Status

        #region Listagem
        /// <summary>
        /// Featured posts first, in their order, then the newest.
        /// </summary>
        private List<PublicacaoMobileModel> ListarLocal()
        {
            return DbConnection.Listar<PublicacaoMobileModel>(p => p.Apagado == false)
                .OrderByDescending(p => p.Destaque).ThenBy(p => p.DestaqueOrdem).ThenByDescending(p => p.DataPublicacao)
                .Select(Completar).ToList();
        }

        /// <summary>
        /// The stored feed at once, refreshed in the background; an empty feed waits for the
        /// server.
        /// </summary>
        public async Task<List<PublicacaoMobileModel>> Listar()
        {
            // A sync still saving (the one run after login) is let finish first, so the stored
            // feed is not read half written; as in SincronizarCompromissos, 10 seconds at most.
            var date = DateTime.UtcNow;
            while (Sincronizando && date.AddSeconds(10) > DateTime.UtcNow)
                await Task.Delay(200);
            var lista = ListarLocal();
            if (!lista.Any())
            {
                await Sincronizar(false);
                lista = ListarLocal();
            }
            else
                _ = Task.Factory.StartNew(() => Sincronizar());

            return lista;
        }

        /// <summary>
        /// The page of 10 older posts that starts at registroInicial, from the server when online.
        /// </summary>
        public async Task<List<PublicacaoMobileModel>> ListarHistorico(int registroInicial)
        {
            if (await UnitOfWork.IsOnline())
            {
                try
                {
                    var config = new ListConfigModel<PublicacaoMobileModel> { FirstRecord = registroInicial, RecordsPerPage = 10 };
                    var response = await PostApiReturn<ReturnListModel<PublicacaoMobileModel>>("Publicacao/ListarHistorico", TipoAutorizacao.Usuario, config);
                    if (!response.IsError)
                    {
                        foreach (var item in response.List)
                            SalvarLocal(item);
                        return response.List.Select(p => Completar(p)).ToList();
                    }
                }
                catch (Exception e)
                {
                    GravaErro(this, "ListarHistorico", e);
                }
            }
            return ListarLocal().Skip(registroInicial).Take(10).ToList();
        }

        /// <summary>
        /// The page of the newest comments that starts registroInicial from the newest, oldest
        /// first (the pages show the newest last).
        /// </summary>
        public async Task<List<PublicacaoComentarioModel>> ListarComentarios(long publicacaoId, int registroInicial, int totalPorPagina)
        {
            await SincronizarComentarios(publicacaoId, false);
            return DbConnection.Listar<PublicacaoComentarioModel>(p => p.PublicacaoId == publicacaoId)
                .OrderByDescending(p => p.DataCriacao).Skip(registroInicial).Take(totalPorPagina).Reverse().ToList();
        }

        /// <summary>Who liked or disliked the post, a page at a time.</summary>
        public async Task<List<PublicacaoUsuarioModel>> ListarGostei(long publicacaoId, int registroInicial, int totalPorPagina)
        {
            if (!await UnitOfWork.IsOnline())
                return new List<PublicacaoUsuarioModel>();

            try
            {
                var config = new ListConfigModel<PublicacaoUsuarioModel> { ObjectFilter = new PublicacaoUsuarioModel { PublicacaoId = publicacaoId }, FirstRecord = registroInicial, RecordsPerPage = totalPorPagina };
                var response = await PostApiReturn<ReturnListModel<PublicacaoUsuarioModel>>("Publicacao/ListarGostei", TipoAutorizacao.Usuario, config);
                return response.IsError ? new List<PublicacaoUsuarioModel>() : response.List;
            }
            catch (Exception e)
            {
                GravaErro(this, "ListarGostei", e);
                return new List<PublicacaoUsuarioModel>();
            }
        }
        #endregion Listagem

        #region Sincronizar
        /// <summary>One sync of the feed at a time; the next one asks only for what changed since.</summary>
        internal static bool Sincronizando { get; set; } = false;

        /// <summary>
        /// Sends the reactions not yet sent, then fetches the posts changed after the newest one
        /// stored (the newest page when none is stored) and tells the screens.
        /// </summary>
        public async Task Sincronizar(bool notificar = true)
        {
            if (!await UnitOfWork.IsOnline())
                return;

            // As in SincronizarCompromissos: a second caller polls every 200 ms while another
            // sync runs, and after 10 seconds clears the flag and returns without syncing.
            var date = DateTime.UtcNow;
            while (Sincronizando)
            {
                if (date.AddSeconds(10) <= DateTime.UtcNow)
                {
                    Sincronizando = false;
                    return;
                }
                await Task.Delay(200);
            }
            Sincronizando = true;
            try
            {
                await AtualizarStatus();

                var ultimoItem = DbConnection.Listar<PublicacaoMobileModel>("SELECT * FROM PublicacaoMobileModel ORDER BY DataAtualizacao DESC LIMIT 1").FirstOrDefault();
                var model = new ParameterDateModel();
                if (ultimoItem != null)
                    model.Date = ultimoItem.DataAtualizacao;

                var response = await PostApiReturn<ReturnListModel<PublicacaoMobileModel>>("Publicacao/Listar", TipoAutorizacao.Usuario, model);
                if (response.IsError || !response.List.Any())
                    return;

                foreach (var item in response.List)
                    SalvarLocal(item);
                if (notificar)
                    NotificarObservadores(response.List.Select(Completar).ToList());
            }
            catch (Exception e)
            {
                GravaErro(this, "Sincronizar", e);
            }
            finally
            {
                Sincronizando = false;
            }
        }

        /// <summary>The post's comments as the server has them now: one removed by its author goes too.</summary>
        private async Task SincronizarComentarios(long publicacaoId, bool notificar = true)
        {
            if (!await UnitOfWork.IsOnline())
                return;

            try
            {
                var response = await PostApiReturn<ReturnListModel<PublicacaoComentarioModel>>("Publicacao/ListarUltimosComentarios", TipoAutorizacao.Usuario, new ParameterIdDateModel(publicacaoId));
                if (response.IsError)
                    return;

                DbConnection.Execute("DELETE FROM PublicacaoComentarioModel WHERE PublicacaoId = ?", publicacaoId);
                foreach (var item in response.List)
                    DbConnection.Salvar(item);
            }
            catch (Exception e)
            {
                GravaErro(this, "SincronizarComentarios", e);
            }
        }
        #endregion Sincronizar

        #region Observadores
        private static readonly IList<IPublicacaoObserver> Observadores = new List<IPublicacaoObserver>();
        private static readonly object Lock = new object();

        public static void RegistrarObservador(IPublicacaoObserver o)
        {
            lock (Lock)
            {
                foreach (var item in Observadores.Where(p => p.GetType() == o.GetType()).ToList())
                    Observadores.Remove(item);

                Observadores.Add(o);
            }
        }

        public static void RemoverObservador(IPublicacaoObserver o)
        {
            lock (Lock)
                Observadores.Remove(o);
        }

        private void NotificarObservadores(PublicacaoMobileModel item)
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

        private void NotificarObservadores(IList<PublicacaoMobileModel> lista)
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
