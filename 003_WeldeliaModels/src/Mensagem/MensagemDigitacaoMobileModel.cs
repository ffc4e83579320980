/*
 * Serializable signal about typing in a conversation, given by the conversation id, the
 * TipoConversa and a Status flag. ToString formats the three values for logs, and
 * MensagemDigitacaoNotificationModel extends this class with a user name.
 */
using System.Runtime.Serialization;


namespace Weldelia.Models.Mensagem
{
    /// <summary>
    /// MensagemDigitacaoMobileModel
    /// </summary>
    [DataContract]
    public class MensagemDigitacaoMobileModel
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MensagemDigitacaoMobileModel()
        {
            
        }

		[DataMember]
		public long ConversaId { get; set; }

		[DataMember]
		public TipoConversa TipoConversa { get; set; }
		
		/// <summary>
		/// Status is a single bool, so each record carries only one of two states for the
		/// conversation.
		/// </summary>
		[DataMember]
		public bool Status { get; set; }

		/// <summary>
        /// ToString()
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("MensagemDigitacaoMobileModel: ConversaId={0}, TipoConversa={1}, Status={2}", 
			                     ConversaId, TipoConversa, Status);
        }
    }
}
