/*
 * Serializable notice about a message: the conversation and message ids, the TipoConversa, the
 * message text, an optional attendance id and an optional update time. ToString formats most of
 * them for logs.
 */
using System;
using System.Runtime.Serialization;


namespace Weldelia.Models.Mensagem
{
    /// <summary>
    /// MensagemNotificacaoModel
    /// </summary>
    [DataContract]
    public class MensagemNotificacaoModel
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MensagemNotificacaoModel()
        {
            
        }

		[DataMember]
		public long ConversaId { get; set; }

		[DataMember]
		public long MensagemId { get; set; }

		[DataMember]
		public TipoConversa TipoConversa { get; set; }

		[DataMember]
		public string Mensagem { get; set; }

		/// <summary>
		/// AtendimentoId and DataAtualizacao are nullable. When unset they stay null and print as
		/// empty text.
		/// </summary>
		[DataMember]
		public long? AtendimentoId { get; set; }

		[DataMember]
		public DateTime? DataAtualizacao { get; set; }

		/// <summary>
        /// ToString()
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // MensagemId is left out of this text, and unlike the sibling ToString methods it has
            // no class-name prefix. A sample line is "ConversaId=5, TipoConversa=...,
            // AtendimentoId=, ...".
            return string.Format("ConversaId={0}, TipoConversa={1}, AtendimentoId={2}, Mensagem={3}, DataAtualizacao={4}", 
			                     ConversaId, TipoConversa, AtendimentoId, Mensagem, DataAtualizacao);
        }
    }
}
