/*
 * Carries the like, dislike and comment totals of one publication for one user in a notification
 * payload; unlike its neighbours it has no SQLite attributes.
 */
using System.Runtime.Serialization;

namespace Weldelia.Models.Publicacao
{
    [DataContract( Name = "PublicacaoGosteiNotificationModel" )]
    public class PublicacaoGosteiNotificationModel
    {
        /// <summary>
        /// Argument order differs from property order: the two like counts come before
        /// totalComentarios, so swapping positional arguments silently mixes the counts.
        /// </summary>
        public PublicacaoGosteiNotificationModel( long usuarioId, long publicacaoId, int totalGostei, int totalNaoGostei, int totalComentarios )
        {
            UsuarioId = usuarioId;
            PublicacaoId = publicacaoId;
            TotalGostei = totalGostei;
            TotalNaoGostei = totalNaoGostei;
            TotalComentarios = totalComentarios;
        }

        public PublicacaoGosteiNotificationModel()
        {

        }
 
        [DataMember]
        public long UsuarioId { get; set; }

        [DataMember]
        public long PublicacaoId { get; set; }

        [DataMember]
        public int TotalComentarios { get; set; }

        [DataMember]
        public int TotalGostei { get; set; }

        [DataMember]
        public int TotalNaoGostei { get; set; }

        public override string ToString()
        {
            // PublicacaoId is printed first under the Id label, ahead of UsuarioId.
            return string.Format( "Publicacao: Id:{0}, Usuario: {1}, Total Gostei:{2}, Total NaoGostei:{3}, Total Comentários: {4}", PublicacaoId, UsuarioId, TotalGostei, TotalNaoGostei, TotalComentarios );
        }
    }
}
