/*
 * Wraps one push notification for a company: title, message, a WeldeliaNotificacaoModel payload
 * and an entity of reference type T, plus topic or target ARN endpoints and a device token.
 * Entidade and NotificacaoSilenciosa have private setters, so in code they are set only through
 * the full constructor.
 */
using System.Runtime.Serialization;

namespace Weldelia.Models.Notificacao
{
    [DataContract]
    public class NotificationModel<T> where T : class
    {
        /// <summary>
        /// Copies each argument into its property; TopicARN, TargetARN and Token stay null and must
        /// be set afterwards.
        /// </summary>
        public NotificationModel(long empresaId, string titulo, string mensagem, WeldeliaNotificacaoModel objeto, T entidade, bool notificacaoSilenciosa )
        {
            EmpresaId = empresaId;
            Titulo = titulo;
            Mensagem = mensagem;
            Objeto = objeto;
            Entidade = entidade;
            NotificacaoSilenciosa = notificacaoSilenciosa;
        }

        /// <summary>
        /// Leaves every property at its default, so Entidade stays null and NotificacaoSilenciosa
        /// false unless a serializer fills them.
        /// </summary>
        public NotificationModel()
        {
            
        }

        /// <summary>
        /// EmpreaId
        /// </summary>
        [DataMember]
        public long EmpresaId { get; set; }

        [DataMember]
        public string Titulo { get; set; }

        [DataMember]
        public string Mensagem { get; set; }

        [DataMember]
        public WeldeliaNotificacaoModel Objeto { get; set; }

        [DataMember]
        public T Entidade { get; private set; }

        [DataMember]
        public bool NotificacaoSilenciosa { get; private set; }

        [DataMember]
        public string TopicARN { get; set; }

        [DataMember]
        public string TargetARN { get; set; }

        /// <summary>
        /// TokenPush ( ANDROID/IOS )
        /// </summary>
        [DataMember]
        public string Token { get; set; }

        public override string ToString()
        {
            // Prefers the topic: with TopicARN empty and TargetARN set, the target is printed as
            // Endpoint.
            string remetente = string.IsNullOrEmpty( TopicARN ) ? TargetARN : TopicARN;
            return string.Format( "NotificationModel: EmpresaId: {0}, Título: {1}, Mensagem: {2}, Endpoint: {3})", EmpresaId, Titulo, Mensagem, remetente );
        }
    }
}
