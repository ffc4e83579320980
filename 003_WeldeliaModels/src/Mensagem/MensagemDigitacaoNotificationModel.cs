/*
 * Typing signal that adds the user's name to the inherited conversation id, kind and status.
 * ToString replaces the base version so the name also appears in logs.
 */
using System.Runtime.Serialization;
using SQLite.Net.Attributes;

namespace Weldelia.Models.Mensagem
{
    /// <summary>
    /// MensagemDigitacaoNotificationModel
    /// </summary>
    [DataContract]
    public class MensagemDigitacaoNotificationModel: MensagemDigitacaoMobileModel
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MensagemDigitacaoNotificationModel()
        {
            
        }

		[DataMember]
		public string NomeUsuario { get; set; }
		
		/// <summary>
        /// ToString()
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Reads the three inherited properties directly. A null NomeUsuario ends the text with
            // "NomeUsuario=" and nothing after it.
            return string.Format("MensagemDigitacaoNotificationModel: ConversaId={0}, TipoConversa={1}, Status={2}, NomeUsuario={3}", 
			                     ConversaId, TipoConversa, Status, NomeUsuario);
        }
    }
}
