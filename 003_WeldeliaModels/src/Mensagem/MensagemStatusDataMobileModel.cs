/*
 * Extends the message status record with the conversation id, its TipoConversa and a second time,
 * DataNovaAtualizacao. The added properties are plain auto-properties and do not write through
 * SetField like the inherited ones.
 */
using System;
using System.Runtime.Serialization;

namespace Weldelia.Models.Mensagem
{
    /// <summary>
    /// MensagemStatusDataMobileModel
    /// </summary>
    [DataContract]
    public class MensagemStatusDataMobileModel : MensagemStatusMobileModel
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MensagemStatusDataMobileModel()
        {
            
        }

		[DataMember]
		public long ConversaId { get; set; }

		[DataMember]
		public  TipoConversa TipoConversa { get; set; }

		/// <summary>
		/// DataNovaAtualizacao is non-nullable and separate from the inherited nullable
		/// DataAtualizacao. An unset value here reads as DateTime.MinValue, while the inherited one
		/// can be null.
		/// </summary>
		[DataMember]
		public DateTime DataNovaAtualizacao { get; set; }

		/// <summary>
        /// ToString()
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Lists the three inherited values first, then the three added here, under this
            // class's own prefix.
            return string.Format("MensagemStatusDataMobileModel: MensagemId={0}, Status={1}, DataAtualizacao={2}, ConversaId={3}, TipoConversa={4}, DataNovaAtualizacao={5}", 
			                     MensagemId, Status, DataAtualizacao, ConversaId, TipoConversa, DataNovaAtualizacao);
        }
    }
}
