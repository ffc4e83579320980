// Stand-in for the app's server: the data of the chat (messages, attachments, groups and their
// members). A message is kept once; each participant has a status on it. The company (support,
// tickets) takes part as user 0: a ticket's messages are a 1:1 between the user and 0 carrying the
// AtendimentoId (a reply from support: NovaMensagem(0, TipoConversa.Individual, userId, ticketId, text, anexoId)).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Weldelia.Models;

namespace Weldelia.Server
{
    /// <summary>A message as the server keeps it.</summary>
    public class Mensagem
    {
        public long Id { get; set; }

        /// <summary>The sender; 0 is the company (support).</summary>
        public long RemetenteId { get; set; }

        public TipoConversa TipoConversa { get; set; }

        /// <summary>1:1: the recipient (0 = the company); group: the group.</summary>
        public long DestinoId { get; set; }

        public long? AtendimentoId { get; set; }

        public long? AnexoId { get; set; }

        public string Texto { get; set; }

        /// <summary>The sender's local key, echoed to the sender and used to drop a message sent twice.</summary>
        public long IdInterno { get; set; }

        public DateTime DataCriacao { get; set; }

        public DateTime DataAtualizacao { get; set; }

        /// <summary>Each participant's status (user id to status); the sender's own is Enviada until deleted.</summary>
        public Dictionary<long, TipoMensagemStatus> Status { get; set; } = new Dictionary<long, TipoMensagemStatus>();
    }

    /// <summary>A chat group of the company and its members.</summary>
    public class Grupo
    {
        public long Id { get; set; }

        public string Nome { get; set; }

        public string Foto { get; set; }

        public string Mensagem { get; set; }

        public bool Ativo { get; set; }

        public bool Bloqueado { get; set; }

        public string MensagemBloqueio { get; set; }

        public bool PermiteMidia { get; set; }

        public bool PermiteSair { get; set; }

        public bool Apagado { get; set; }

        public DateTime DataAtualizacao { get; set; }

        public List<long> Membros { get; set; } = new List<long>();
    }

    public partial class Store
    {
        public List<Mensagem> Mensagens { get; set; } = new List<Mensagem>();

        public List<AnexoModel> Anexos { get; set; } = new List<AnexoModel>();

        public List<Grupo> Grupos { get; set; } = new List<Grupo>();

        /// <summary>YouTube video id to title: what the video page's title lookup answers.</summary>
        public Dictionary<string, string> VideosYouTube { get; set; } = new Dictionary<string, string>();

        /// <summary>The users who take part in a conversation: the two of a 1:1, the members of a group.</summary>
        public List<long> Participantes(long remetenteId, TipoConversa tipo, long destinoId)
        {
            if (tipo == TipoConversa.Grupo)
                return Grupos.First(g => g.Id == destinoId).Membros.ToList();
            return new List<long> { remetenteId, destinoId };
        }

        /// <summary>
        /// Stores a new message: the sender has it as Enviada, every other participant as not yet
        /// delivered (NaoEntregue).
        /// </summary>
        public Mensagem NovaMensagem(long remetenteId, TipoConversa tipo, long destinoId, long? atendimentoId, string texto, long? anexoId, long idInterno = 0)
        {
            var agora = Agora();
            var mensagem = new Mensagem
            {
                Id = NovoId(Mensagens, m => m.Id),
                RemetenteId = remetenteId,
                TipoConversa = tipo,
                DestinoId = destinoId,
                AtendimentoId = atendimentoId,
                AnexoId = anexoId,
                Texto = texto,
                IdInterno = idInterno,
                DataCriacao = agora,
                DataAtualizacao = agora
            };
            foreach (var participante in Participantes(remetenteId, tipo, destinoId))
                mensagem.Status[participante] = participante == remetenteId ? TipoMensagemStatus.Enviada : TipoMensagemStatus.NaoEntregue;
            Mensagens.Add(mensagem);
            return mensagem;
        }
    }
}
