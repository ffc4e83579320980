using System.Runtime.Serialization;

namespace Weldelia.Models.Notificacao
{
    /// <summary>
    /// The payload that reaches the device inside NotificationModel.Objeto.
    /// </summary>
    [DataContract( Name = "WeldeliaNotificacaoModel" )]
    public class WeldeliaNotificacaoModel
    {
        [DataMember]
        public TipoNotificacao Tipo { get; set; }

        [DataMember]
        public ModuloSistema Modulo { get; set; }

        /// <summary>
        /// Id do registro que foi salvo. id enviado para o cliente e Android para ele abrir e consultar src../notificacao/{id}/{tipo}/{modulo}
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Text form of the record sent with the notification.
        /// </summary>
        [DataMember]
        public string Objeto { get; set; }

        [DataMember]
        public string Titulo { get; set; }

        /// <summary>
        /// Mensagem a ser exibida na notificação. 
        /// </summary>
        [DataMember]
        public string Mensagem { get; set; }

        /// <summary>
        /// Nome da imagem com a extensão do arquivo. Este nome da imagem incluindo a extensão será utilizado como nome da imagem ao salvar no aqrrquivo z-images no app
        /// </summary>
        [DataMember]
        public string Imagem { get; set; }

        /// <summary>
        /// Se usamos o som default do iOS ou do Android. No caso do Android ele sempre irá usar o próprio som do AMazon SNS. No IOs ele mostrará som default.
        /// </summary>
        [DataMember]
        public TipoSom TipoSom { get; set; }

        /// <summary>
        /// The format ends with a comma and space after Objeto, which shows in the output.
        /// </summary>
        public override string ToString()
        {
            return string.Format( "WeldeliaNotificacaoModel: Tipo: {0}, Modulo: {1}, Id: {2}, Titulo: {3}, Mensagem: {4}, Imagem: {5}, TipoSom: {6}, Objeto: {7}, ", Tipo, Modulo, Id, Titulo, Mensagem, Imagem, TipoSom, Objeto );
        }
    }
}
