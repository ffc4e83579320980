namespace Weldelia.Models.Mensagem
{
    /// <summary>
    /// MensagemAnexoModel
    /// </summary>
    public class MensagemAnexoModel: MensagemModel
    {
		/// <summary>
        /// Contructor
        /// </summary>
        public MensagemAnexoModel()
        {
            // Creates the attachment up front so callers can set its fields without a null check.
            // The object is still not persisted with the message row.
            Anexo = new AnexoModel();
        }
    }
}
