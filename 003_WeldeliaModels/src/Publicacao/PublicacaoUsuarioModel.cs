/*
 * Records one user's reactions and views on a publication, each as a nullable timestamp, stored
 * locally under an auto-increment IdInterno key with a Sincronizado flag.
 */
using System;
using System.Runtime.Serialization;
using DLToolkit.PageFactory;
using SQLite.Net.Attributes;

namespace Weldelia.Models.Publicacao
{
    [DataContract( Name = "PublicacaoUsuarioModel" )]
    public class PublicacaoUsuarioModel
    {
        /// <summary>
        /// Local key generated by SQLite, separate from Id, so several rows may carry the same Id
        /// and PublicacaoId.
        /// </summary>
        [AutoIncrement]
        [PrimaryKey]
        [DataMember]
        public int IdInterno { get; set; }

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public long PublicacaoId { get; set; }

        /// <summary>
        /// Each event timestamp is null when no time is set for it, and ToString then prints it as
        /// empty.
        /// </summary>
        [DataMember]
        public DateTime? Gostei { get; set; }

        [DataMember]
        public DateTime? VisualizouPublicacao { get; set; }

        [DataMember]
        public DateTime? VisualizouMidia { get; set; }

        [DataMember]
        public DateTime? Clicou { get; set; }

        [DataMember]
        public DateTime? DataCriacao { get; set; }

        [DataMember]
        public DateTime? DataAtualizacao { get; set; }

        [DataMember]
        public DateTime? NaoGostei { get; set; }

        /// <summary>
        /// Foto do usuario caso ele tenha gostado/desgostado
        /// </summary>
        [DataMember]
        public string Foto { get; set; }

        /// <summary>
        /// Nome do usuario caso ele tenha gostado/desgostado
        /// </summary>
        [DataMember]
        public string Usuario { get; set; }

        [DataMember]
        public bool Sincronizado { get; set; }

        public override string ToString()
        {
            // Prints Id under the Usuario label and shortens the event names to C, G, NG, VM and
            // VP.
            return string.Format( "Publicacao: PublicacaoId:{0}, Usuario:{1}, C:{2}, G:{3}, NG:{4}, VM:{5}, VP:{6}, IdInterno:{7}", PublicacaoId, Id, Clicou, Gostei, NaoGostei, VisualizouMidia, VisualizouPublicacao, IdInterno );
        }
    }
}
