// Stand-in for the app's server: private and group conversations, messages and their statuses,
// attachments, groups, and the title lookup of YouTube links. Each message is answered from the
// caller's point of view (Tipo, ConversaId, MeuStatus, UsuarioStatus); the other participants hear
// of changes through the hub.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNetCore.Http;
using Weldelia.Models;
using Weldelia.Models.Atendimento;
using Weldelia.Models.Base;
using Weldelia.Models.Grupo;
using Weldelia.Models.Mensagem;
using Weldelia.Models.Usuario;

namespace Weldelia.Server
{
    public partial class Api
    {
        /// <summary>The other side of the message for the user: the other user of a 1:1 (0 = the company), or the group.</summary>
        private static long ConversaId(Mensagem mensagem, long usuarioId)
        {
            if (mensagem.TipoConversa == TipoConversa.Grupo)
                return mensagem.DestinoId;
            return mensagem.RemetenteId == usuarioId ? mensagem.DestinoId : mensagem.RemetenteId;
        }

        private static bool Visivel(Mensagem mensagem, long usuarioId)
        {
            return mensagem.Status.ContainsKey(usuarioId);
        }

        private string Nome(long usuarioId)
        {
            return usuarioId == 0 ? Store.Empresa.Nome : Store.Usuarios.FirstOrDefault(u => u.Id == usuarioId)?.Nome;
        }

        /// <summary>The message as the user sees it.</summary>
        private MensagemModel Visao(Mensagem mensagem, long usuarioId)
        {
            var enviada = mensagem.RemetenteId == usuarioId;
            var outros = mensagem.Status.Where(s => s.Key != mensagem.RemetenteId).Select(s => s.Value == TipoMensagemStatus.Apagada ? TipoMensagemStatus.Lida : s.Value).ToList();
            var remetente = Store.Usuarios.FirstOrDefault(u => u.Id == mensagem.RemetenteId);
            return new MensagemModel
            {
                Id = mensagem.Id,
                RemetenteId = mensagem.RemetenteId,
                Remetente = Nome(mensagem.RemetenteId),
                Foto = remetente?.FotoMobile ?? remetente?.Foto,
                AnexoId = mensagem.AnexoId,
                Anexo = mensagem.AnexoId == null ? null : Store.Anexos.FirstOrDefault(a => a.Id == mensagem.AnexoId),
                AtendimentoId = mensagem.AtendimentoId,
                IdInterno = enviada ? mensagem.IdInterno : 0,
                Tipo = enviada ? TipoMensagem.Enviada : TipoMensagem.Recebida,
                ConversaId = ConversaId(mensagem, usuarioId),
                TipoConversa = mensagem.TipoConversa,
                Texto = mensagem.Texto,
                MeuStatus = mensagem.Status[usuarioId],
                UsuarioStatus = enviada
                    ? (outros.Any() ? outros.Min() : TipoMensagemStatus.Enviada)
                    : (mensagem.Status.TryGetValue(mensagem.RemetenteId, out var status) ? status : TipoMensagemStatus.Enviada),
                DataCriacao = mensagem.DataCriacao,
                DataAtualizacao = mensagem.DataAtualizacao
            };
        }

        /// <summary>The messages of one conversation of the user: a 1:1 (0 = the company) or a group.</summary>
        private IEnumerable<Mensagem> DaConversa(long usuarioId, TipoConversa tipo, long conversaId)
        {
            return Store.Mensagens.Where(m => Visivel(m, usuarioId) && (m.TipoConversa == TipoConversa.Grupo) == (tipo == TipoConversa.Grupo) && ConversaId(m, usuarioId) == conversaId);
        }

        private static bool Lida(Mensagem mensagem, long usuarioId)
        {
            return mensagem.RemetenteId == usuarioId || mensagem.Status[usuarioId] >= TipoMensagemStatus.Lida;
        }

        private Grupo GrupoDoUsuario(long grupoId, long usuarioId)
        {
            var grupo = Store.Grupos.FirstOrDefault(g => g.Id == grupoId);
            if (grupo == null || !grupo.Membros.Contains(usuarioId))
                throw new ApiError("Grupo não encontrado.");
            return grupo;
        }

        /// <summary>Up to the page size (21 when not given) of messages created before the date given, or the newest ones, oldest first.</summary>
        private ReturnListModel<MensagemModel> Historico<T>(IEnumerable<Mensagem> mensagens, ListConfigModel<T> config, long usuarioId) where T : class
        {
            var pagina = mensagens.Where(m => m.Status[usuarioId] != TipoMensagemStatus.Apagada && (config.DataSicronizacao == null || m.DataCriacao < config.DataSicronizacao))
                .OrderByDescending(m => m.DataCriacao).Take(config.RecordsPerPage > 0 ? config.RecordsPerPage : 21).OrderBy(m => m.DataCriacao);
            return Lista(pagina.Select(m => Visao(m, usuarioId)));
        }

        /// <summary>Tells the sender the user's status on the message, seen from the sender's side (now through the hub, else at the next sync).</summary>
        private void NotificarStatus(Mensagem mensagem, long usuarioId)
        {
            if (mensagem.RemetenteId == 0 || mensagem.RemetenteId == usuarioId)
                return;
            Store.Pendente(mensagem.TipoConversa == TipoConversa.Grupo ? ModuloSistema.Grupo : ModuloSistema.Conversa, new[] { mensagem.RemetenteId });
            Hub.Enviar(mensagem.RemetenteId, "NotificarStatusMensagem", new MensagemStatusNotificationModel
            {
                ConversaId = ConversaId(mensagem, mensagem.RemetenteId),
                TipoConversa = mensagem.TipoConversa,
                Status = mensagem.Status[usuarioId],
                AtendimentoId = mensagem.AtendimentoId,
                DataAtualizacao = mensagem.DataAtualizacao
            });
        }

        private void RegistrarMensagem()
        {
            Route("Mensagem/ListarConversas", call =>
            {
                var data = call.Read<ParameterDateModel>().Date;
                var usuarioId = call.Usuario.Id;
                var conversas = Store.Mensagens.Where(m => Visivel(m, usuarioId) && m.TipoConversa != TipoConversa.Grupo && ConversaId(m, usuarioId) > 0)
                    .GroupBy(m => ConversaId(m, usuarioId))
                    .Select(g =>
                    {
                        var outro = Store.Usuarios.First(u => u.Id == g.Key);
                        return new ConversaModel
                        {
                            Tipo = TipoConversa.Individual,
                            Id = outro.Id,
                            Titulo = outro.Nome,
                            Foto = outro.FotoMobile ?? outro.Foto,
                            OnLine = Hub.Online(outro.Id),
                            Apagado = g.All(m => m.Status[usuarioId] == TipoMensagemStatus.Apagada),
                            DataAtualizacao = g.Max(m => m.DataAtualizacao),
                            TotalMensagensNaoLidas = g.Count(m => !Lida(m, usuarioId))
                        };
                    });
                return Lista(conversas.Where(c => data == null || c.DataAtualizacao > data));
            });

            Route("Mensagem/ListarConversasGrupo", call =>
            {
                var data = call.Read<ParameterDateModel>().Date;
                var usuarioId = call.Usuario.Id;
                return Lista(Store.Grupos.Where(g => g.Membros.Contains(usuarioId) && (data == null || g.DataAtualizacao > data)).Select(g => new ConversaModel
                {
                    Tipo = TipoConversa.Grupo,
                    Id = g.Id,
                    Titulo = g.Nome,
                    Foto = g.Foto,
                    OnLine = g.Ativo,
                    Apagado = g.Apagado,
                    DataAtualizacao = g.DataAtualizacao,
                    TotalMensagensNaoLidas = DaConversa(usuarioId, TipoConversa.Grupo, g.Id).Count(m => !Lida(m, usuarioId))
                }));
            });

            // 1:1: the messages of the conversation with user ObjectFilter.Id (0 = the company);
            // groups (ObjectFilter.Id 0): those of all the user's groups.
            Route("Mensagem/ListarMensagens", call =>
            {
                var config = call.Read<ListConfigModel<ConversaModel>>();
                var usuarioId = call.Usuario.Id;
                var mensagens = config.ObjectFilter.Tipo == TipoConversa.Grupo
                    ? Store.Mensagens.Where(m => Visivel(m, usuarioId) && m.TipoConversa == TipoConversa.Grupo && (config.ObjectFilter.Id == 0 || m.DestinoId == config.ObjectFilter.Id))
                    : DaConversa(usuarioId, TipoConversa.Individual, config.ObjectFilter.Id);
                return Lista(mensagens.Where(m => config.DataSicronizacao == null || m.DataAtualizacao > config.DataSicronizacao)
                    .OrderBy(m => m.DataCriacao).Select(m => Visao(m, usuarioId)));
            });

            Route("Mensagem/ListarMensagensHistorico", call =>
            {
                var config = call.Read<ListConfigModel<ConversaModel>>();
                if (config.ObjectFilter.Tipo == TipoConversa.Grupo)
                    GrupoDoUsuario(config.ObjectFilter.Id, call.Usuario.Id);
                return Historico(DaConversa(call.Usuario.Id, config.ObjectFilter.Tipo, config.ObjectFilter.Id), config, call.Usuario.Id);
            });

            Route("Mensagem/ListarMensagensAtendimento", call =>
            {
                var config = call.Read<ListConfigModel<AtendimentoModel>>();
                return Historico(DaConversa(call.Usuario.Id, TipoConversa.Individual, 0).Where(m => m.AtendimentoId == config.ObjectFilter.Id), config, call.Usuario.Id);
            });

            Route("Mensagem/EnviarPorLista", call =>
            {
                var usuarioId = call.Usuario.Id;
                var enviadas = new List<Mensagem>();
                foreach (var item in call.Read<List<MensagemModel>>())
                {
                    // A resend is the same message sent again: same local key, conversation and
                    // content, and still kept by the sender (after a clear the local keys start over).
                    var tipo = item.TipoConversa == TipoConversa.Grupo ? TipoConversa.Grupo : TipoConversa.Individual;
                    var mensagem = Store.Mensagens.FirstOrDefault(m => m.RemetenteId == usuarioId && item.IdInterno > 0 && m.IdInterno == item.IdInterno
                        && m.TipoConversa == tipo && m.DestinoId == item.ConversaId && m.AtendimentoId == item.AtendimentoId
                        && m.Texto == item.Texto && m.AnexoId == item.AnexoId && m.Status[usuarioId] != TipoMensagemStatus.Apagada);
                    if (mensagem == null)
                    {
                        // A message that cannot be delivered (empty, unknown attachment or
                        // recipient, a group the sender is not in or that is closed) is left out of
                        // the answer: it stays queued on the phone and does not hold back the others.
                        var grupo = item.TipoConversa == TipoConversa.Grupo ? Store.Grupos.FirstOrDefault(g => g.Id == item.ConversaId && g.Membros.Contains(usuarioId)) : null;
                        if ((string.IsNullOrEmpty(item.Texto) && item.AnexoId == null)
                            || (item.AnexoId != null && !Store.Anexos.Any(a => a.Id == item.AnexoId))
                            || (item.TipoConversa == TipoConversa.Grupo && (grupo == null || !grupo.Ativo || grupo.Bloqueado))
                            || (item.TipoConversa != TipoConversa.Grupo && (item.ConversaId == usuarioId || (item.ConversaId != 0 && !Store.Usuarios.Any(u => u.Id == item.ConversaId)))))
                            continue;

                        mensagem = Store.NovaMensagem(usuarioId, tipo, item.ConversaId, item.AtendimentoId, item.Texto, item.AnexoId, item.IdInterno);
                        var destinatarios = mensagem.Status.Keys.Where(id => id != usuarioId && id != 0).ToList();
                        foreach (var destinatario in destinatarios)
                            Hub.Enviar(destinatario, "NotificarMensagem", new MensagemNotificacaoModel
                            {
                                ConversaId = ConversaId(mensagem, destinatario),
                                MensagemId = mensagem.Id,
                                TipoConversa = mensagem.TipoConversa,
                                Mensagem = mensagem.Texto,
                                AtendimentoId = mensagem.AtendimentoId,
                                DataAtualizacao = mensagem.DataAtualizacao
                            });
                        Store.Pendente(mensagem.TipoConversa == TipoConversa.Grupo ? ModuloSistema.Grupo : ModuloSistema.Conversa, destinatarios);
                    }
                    enviadas.Add(mensagem);
                }
                return Lista(enviadas.Select(m => Visao(m, usuarioId)));
            });

            // The caller's status on each message only rises; a message received or read also
            // makes the earlier ones of its conversation received or read. The senders are told.
            Route("Mensagem/MudarStatusPorLista", call =>
            {
                var usuarioId = call.Usuario.Id;
                var alteradas = new List<Mensagem>();
                foreach (var item in call.Read<List<MensagemStatusMobileModel>>())
                {
                    var mensagem = Store.Mensagens.FirstOrDefault(m => m.Id == item.MensagemId && Visivel(m, usuarioId));
                    if (mensagem == null || (mensagem.RemetenteId == usuarioId && item.Status != TipoMensagemStatus.Apagada))
                        continue;
                    var mensagens = item.Status == TipoMensagemStatus.Apagada
                        ? new List<Mensagem> { mensagem }
                        : DaConversa(usuarioId, mensagem.TipoConversa, ConversaId(mensagem, usuarioId)).Where(m => m.RemetenteId != usuarioId && m.DataCriacao <= mensagem.DataCriacao).ToList();
                    foreach (var m in mensagens.Where(m => m.Status[usuarioId] < item.Status))
                    {
                        m.Status[usuarioId] = item.Status;
                        m.DataAtualizacao = Store.Agora();
                        if (!alteradas.Contains(m))
                            alteradas.Add(m);
                    }
                }
                foreach (var ultima in alteradas.Where(m => m.Status[usuarioId] != TipoMensagemStatus.Apagada).GroupBy(m => new { m.RemetenteId, m.TipoConversa, m.DestinoId }).Select(g => g.OrderBy(m => m.DataCriacao).Last()))
                    NotificarStatus(ultima, usuarioId);
                return Ok();
            });

            // Hides the conversation's messages from the caller only.
            Route("Mensagem/RemoverConversa", call =>
            {
                var conversa = call.Read<ConversaModel>();
                foreach (var mensagem in DaConversa(call.Usuario.Id, conversa.Tipo, conversa.Id).Where(m => m.Status[call.Usuario.Id] != TipoMensagemStatus.Apagada).ToList())
                {
                    mensagem.Status[call.Usuario.Id] = TipoMensagemStatus.Apagada;
                    mensagem.DataAtualizacao = Store.Agora();
                }
                return Ok();
            });

            Route("Mensagem/EnviarAnexo", call =>
            {
                var anexo = call.Read<AnexoModel>();
                if (string.IsNullOrEmpty(anexo.Path) || anexo.TipoAnexo == TipoAnexo.Nenhum)
                    throw new ApiError("Anexo inválido.");
                anexo.Id = Store.NovoId(Store.Anexos, a => a.Id);
                anexo.DataCriacao = anexo.DataAtualizacao = Store.Agora();
                Store.Anexos.Add(anexo);
                return Entity(anexo);
            });

            // Another client of the user (the web chat) tells that the user is typing.
            Route("Mensagem/Digitando", call =>
            {
                var digitacao = call.Read<MensagemDigitacaoMobileModel>();
                var usuarioId = call.Usuario.Id;
                var destinatarios = digitacao.TipoConversa == TipoConversa.Grupo
                    ? GrupoDoUsuario(digitacao.ConversaId, usuarioId).Membros.Where(id => id != usuarioId).ToList()
                    : new List<long> { digitacao.ConversaId };
                foreach (var destinatario in destinatarios)
                    Hub.Enviar(destinatario, "NotificarDigitacao", new MensagemDigitacaoNotificationModel
                    {
                        ConversaId = digitacao.TipoConversa == TipoConversa.Grupo ? digitacao.ConversaId : usuarioId,
                        TipoConversa = digitacao.TipoConversa,
                        Status = digitacao.Status,
                        NomeUsuario = call.Usuario.Nome
                    });
                return Ok();
            });

            Route("Anexo/ObterAnexo", call => Entity(Store.Anexos.FirstOrDefault(a => a.Id == call.Read<ParameterIdModel>().Id) ?? throw new ApiError("Erro_404")));

            Route("Grupo/ObterStatus", call =>
            {
                var grupo = GrupoDoUsuario(call.Id ?? 0, call.Usuario.Id);
                return Entity(new GrupoStatusModel
                {
                    Id = grupo.Id,
                    Ativo = grupo.Ativo,
                    Mensagem = grupo.Mensagem,
                    Bloqueado = grupo.Bloqueado,
                    MensagemBloqueio = grupo.MensagemBloqueio,
                    PermiteMidia = grupo.PermiteMidia,
                    PermiteSair = grupo.PermiteSair,
                    DataExpiracao = DateTime.UtcNow.AddDays(1),
                    TotalDeMembros = grupo.Membros.Count
                });
            });

            // A page of the members (RecordsPerPage 0: all of them), RecordCount the total.
            Route("Grupo/ListarMembros", call =>
            {
                var config = call.Read<ListConfigModel<GrupoStatusModel>>();
                var grupo = GrupoDoUsuario(config.ObjectFilter.Id, call.Usuario.Id);
                var membros = Store.Usuarios.Where(u => grupo.Membros.Contains(u.Id)).OrderBy(u => u.Nome).Select(u => new UsuarioModel
                {
                    Id = u.Id,
                    Nome = u.Nome,
                    Foto = u.Foto,
                    FotoMobile = u.FotoMobile,
                    Mensagem = u.Mensagem,
                    OnLine = Hub.Online(u.Id),
                    DataAtualizacao = u.DataAtualizacao
                }).ToList();
                return Lista(membros.Skip(config.FirstRecord).Take(config.RecordsPerPage > 0 ? config.RecordsPerPage : membros.Count), membros.Count);
            });
        }

        /// <summary>
        /// The video information page that the app reads a YouTube link's title from
        /// (get_video_info?video_id=ID): a query string with the title, or a failure for an
        /// unknown video.
        /// </summary>
        public Task InformacoesVideo(HttpContext context)
        {
            string titulo;
            lock (Store)
                Store.VideosYouTube.TryGetValue(context.Request.Query["video_id"].ToString(), out titulo);
            context.Response.ContentType = "application/x-www-form-urlencoded";
            return context.Response.WriteAsync(titulo == null
                ? "status=fail&errorcode=100&reason=" + HttpUtility.UrlEncode("Vídeo indisponível")
                : "status=ok&title=" + HttpUtility.UrlEncode(titulo) + "&video_id=" + HttpUtility.UrlEncode(context.Request.Query["video_id"].ToString()));
        }
    }
}
