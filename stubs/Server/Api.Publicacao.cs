// Stand-in for the app's server: the publications feed (posts, reactions and comments).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Weldelia.Models;
using Weldelia.Models.Base;
using Weldelia.Models.Publicacao;

namespace Weldelia.Server
{
    public partial class Api
    {
        /// <summary>The posts a user sees (published, not deleted) in the feed's order: featured ones first by their order, then the newest.</summary>
        private List<PublicacaoModel> Feed()
        {
            var agora = DateTime.UtcNow;
            return Store.Publicacoes.Where(p => !p.Apagado && p.DataPublicacao <= agora)
                .OrderByDescending(p => p.Destaque).ThenBy(p => p.DestaqueOrdem).ThenByDescending(p => p.DataPublicacao).ToList();
        }

        private PublicacaoModel Publicacao(long id)
        {
            return Store.Publicacoes.FirstOrDefault(p => p.Id == id && !p.Apagado) ?? throw new ApiError("Erro_404");
        }

        private PublicacaoUsuarioModel StatusPublicacao(long publicacaoId, long usuarioId)
        {
            return Store.PublicacoesUsuarios.FirstOrDefault(s => s.PublicacaoId == publicacaoId && s.Id == usuarioId);
        }

        /// <summary>The post as the user gets it: a copy with the user's own reaction (an empty one when none).</summary>
        private PublicacaoModel ParaUsuario(PublicacaoModel publicacao, Usuario usuario)
        {
            var copia = JsonConvert.DeserializeObject<PublicacaoModel>(JsonConvert.SerializeObject(publicacao, Json), Json);
            var status = StatusPublicacao(publicacao.Id, usuario.Id);
            copia.MeuStatus = status == null
                ? new PublicacaoUsuarioModel { Id = usuario.Id, PublicacaoId = publicacao.Id, Sincronizado = true }
                : JsonConvert.DeserializeObject<PublicacaoUsuarioModel>(JsonConvert.SerializeObject(status, Json), Json);
            return copia;
        }

        /// <summary>
        /// Counts the post's likes, dislikes and comments again, marks it changed and tells the
        /// other users' apps the new totals (those not connected fetch the feed when they connect).
        /// </summary>
        private void AtualizarTotais(PublicacaoModel publicacao, Usuario autor)
        {
            var status = Store.PublicacoesUsuarios.Where(s => s.PublicacaoId == publicacao.Id).ToList();
            publicacao.TotalGostei = status.Count(s => s.Gostei != null);
            publicacao.TotalNaoGostei = status.Count(s => s.NaoGostei != null);
            publicacao.TotalComentarios = Store.PublicacoesComentarios.Count(c => c.PublicacaoId == publicacao.Id);
            publicacao.DataAtualizacao = Store.Agora();

            var aviso = new PublicacaoGosteiNotificationModel(autor.Id, publicacao.Id, publicacao.TotalGostei, publicacao.TotalNaoGostei, publicacao.TotalComentarios);
            foreach (var usuario in Store.Usuarios.Where(u => u.Id != autor.Id))
            {
                if (Hub.Online(usuario.Id))
                    Hub.Enviar(usuario.Id, "NotificarStatusPublicacao", aviso);
                else
                    Store.Pendente(ModuloSistema.Publicacao, new[] { usuario.Id });
            }
        }

        private void RegistrarPublicacao()
        {
            // Changed after Date (deleted ones included); with no Date, the featured posts and the newest page of 10.
            Route("Publicacao/Listar", call =>
            {
                var data = call.Read<ParameterDateModel>().Date;
                var lista = data == null
                    ? Feed().Where(p => p.Destaque).Concat(Feed().Where(p => !p.Destaque).Take(10))
                    : Store.Publicacoes.Where(p => p.DataAtualizacao > data && p.DataPublicacao <= DateTime.UtcNow).OrderBy(p => p.DataAtualizacao);
                return Lista(lista.Select(p => ParaUsuario(p, call.Usuario)));
            });

            Route("Publicacao/ListarHistorico", call =>
            {
                var config = call.Read<ListConfigModel<PublicacaoModel>>();
                var feed = Feed();
                return Lista(feed.Skip(config.FirstRecord).Take(config.RecordsPerPage > 0 ? config.RecordsPerPage : 10).Select(p => ParaUsuario(p, call.Usuario)), feed.Count);
            });

            Route("Publicacao/Obter", call => Entity(ParaUsuario(Publicacao(call.Id ?? 0), call.Usuario)));

            // The caller's reactions as the app keeps them: the dates of like, dislike, views and
            // click (a reaction to a post since deleted is dropped, so the app stops sending it).
            Route("Publicacao/AtualizarStatus", call =>
            {
                foreach (var enviado in call.Read<List<PublicacaoUsuarioModel>>())
                {
                    var publicacao = Store.Publicacoes.FirstOrDefault(p => p.Id == enviado.PublicacaoId && !p.Apagado);
                    if (publicacao == null)
                        continue;
                    var status = StatusPublicacao(publicacao.Id, call.Usuario.Id);
                    if (status == null)
                        Store.PublicacoesUsuarios.Add(status = new PublicacaoUsuarioModel { Id = call.Usuario.Id, PublicacaoId = publicacao.Id, DataCriacao = Store.Agora(), Sincronizado = true });
                    status.Gostei = publicacao.PermiteGostar ? enviado.Gostei : null;
                    status.NaoGostei = publicacao.PermiteNaoGostar && enviado.Gostei == null ? enviado.NaoGostei : null;
                    status.VisualizouPublicacao = enviado.VisualizouPublicacao ?? status.VisualizouPublicacao;
                    status.VisualizouMidia = enviado.VisualizouMidia ?? status.VisualizouMidia;
                    status.Clicou = enviado.Clicou ?? status.Clicou;
                    status.Usuario = call.Usuario.Nome;
                    status.Foto = call.Usuario.Foto;
                    status.DataAtualizacao = Store.Agora();
                    AtualizarTotais(publicacao, call.Usuario);
                }
                return Ok();
            });

            Route("Publicacao/EnviarComentario", call =>
            {
                var comentario = call.Read<PublicacaoComentarioModel>();
                var publicacao = Publicacao(comentario.PublicacaoId);
                if (!publicacao.PermiteComentario)
                    throw new ApiError("NaoEPossivelComentarEstaPublicacao");
                if (string.IsNullOrWhiteSpace(comentario.Texto))
                    throw new ApiError("CampoObrigatorio");
                var agora = Store.Agora();
                Store.PublicacoesComentarios.Add(new PublicacaoComentarioModel
                {
                    Id = Store.NovoId(Store.PublicacoesComentarios, c => c.Id),
                    PublicacaoId = publicacao.Id,
                    UsuarioId = call.Usuario.Id,
                    Usuario = call.Usuario.Nome,
                    Foto = call.Usuario.Foto,
                    Texto = comentario.Texto.Trim(),
                    DataCriacao = agora,
                    DataAtualizacao = agora
                });
                AtualizarTotais(publicacao, call.Usuario);
                return Ok();
            });

            // Only the author removes a comment.
            Route("Publicacao/RemoverComentario", call =>
            {
                var id = call.Read<ParameterIdModel>().Id;
                var comentario = Store.PublicacoesComentarios.FirstOrDefault(c => c.Id == id) ?? throw new ApiError("Erro_404");
                if (comentario.UsuarioId != call.Usuario.Id)
                    throw new ApiError("SemAcesso");
                Store.PublicacoesComentarios.Remove(comentario);
                AtualizarTotais(Publicacao(comentario.PublicacaoId), call.Usuario);
                return Ok();
            });

            // The post's comments changed after Date (all with no Date), oldest first.
            Route("Publicacao/ListarUltimosComentarios", call =>
            {
                var parametro = call.Read<ParameterIdDateModel>();
                var publicacao = Publicacao(parametro.Id);
                return Lista(Store.PublicacoesComentarios.Where(c => c.PublicacaoId == publicacao.Id && (parametro.Date == null || c.DataAtualizacao > parametro.Date))
                    .OrderBy(c => c.DataCriacao));
            });

            // Who liked or disliked the post, the latest first, with their name and photo.
            Route("Publicacao/ListarGostei", call =>
            {
                var config = call.Read<ListConfigModel<PublicacaoUsuarioModel>>();
                var publicacao = Publicacao(config.ObjectFilter?.PublicacaoId ?? 0);
                var lista = Store.PublicacoesUsuarios.Where(s => s.PublicacaoId == publicacao.Id && (s.Gostei != null || s.NaoGostei != null))
                    .OrderByDescending(s => s.Gostei ?? s.NaoGostei).ToList();
                foreach (var status in lista)
                {
                    var usuario = Store.Usuarios.FirstOrDefault(u => u.Id == status.Id);
                    status.Usuario = usuario?.Nome;
                    status.Foto = usuario?.Foto;
                }
                return Lista(lista.Skip(config.FirstRecord).Take(config.RecordsPerPage > 0 ? config.RecordsPerPage : lista.Count), lista.Count);
            });
        }
    }
}
