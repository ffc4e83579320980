/*
 * Represents one comment on a publication, stored locally under primary key Id and serialized with
 * the author's id, name and photo, the text and creation and update timestamps.
 */
using System;
using System.Runtime.Serialization;
using SQLite.Net.Attributes;

namespace Weldelia.Models.Publicacao
{
    [DataContract( Name = "PublicacaoComentarioModel" )]
    public class PublicacaoComentarioModel
    {
        [DataMember]
        [PrimaryKey]
        public long Id { get; set; }

        [DataMember]
        public long PublicacaoId { get; set; }

        [DataMember]
        public long UsuarioId { get; set; }

        [DataMember]
        public string Usuario { get; set; }

        [DataMember]
        public string Foto { get; set; }

        [DataMember]
        public string Texto { get; set; }

        [DataMember]
        public DateTime DataCriacao { get; set; }

        [DataMember]
        public DateTime DataAtualizacao { get; set; }

        public override string ToString()
        {
            // Prints only the author id, the publication id and the text; dates, name and photo
            // are left out.
            return string.Format( "PublicacaoComentarioModel: UsuarioId: {0}, Publicação: {1}, Comentário: {2}", UsuarioId, PublicacaoId, Texto );
        }
    }
}
