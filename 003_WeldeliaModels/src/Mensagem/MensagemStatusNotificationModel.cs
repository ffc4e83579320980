/*
 * Serializable notice that messages in a conversation changed status. It holds the conversation id
 * and TipoConversa, the new TipoMensagemStatus, an optional attendance id and an optional update
 * time. It carries no message id, so it names a conversation rather than a single message.
 */
using System;
using System.Runtime.Serialization;

namespace Weldelia.Models.Mensagem
{
    /// <summary>
    /// MensagemStatusNotificationModel
    /// </summary>
    [DataContract]
    public class MensagemStatusNotificationModel
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MensagemStatusNotificationModel()
        {
            
        }

		[DataMember]
		public long ConversaId { get; set; }
		
		[DataMember]
		public TipoConversa TipoConversa { get; set; }

		[DataMember]
		public TipoMensagemStatus Status { get; set; }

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
			// Null AtendimentoId and DataAtualizacao both print as empty, e.g. "AtendimentoId=,
			// DataAtualizacao=".
			return string.Format("MensagemStatusNotificationModel: ConversaId={0}, TipoConversa={1}, Status={2}, AtendimentoId={3}, DataAtualizacao={4}", 
			                     ConversaId, TipoConversa, Status, AtendimentoId, DataAtualizacao);
        }
    }
}
