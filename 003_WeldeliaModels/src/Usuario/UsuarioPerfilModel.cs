/*
 * Full profile record for one user: contact strings, an optional birth date, optional Estado and
 * Cidade ids with their names, coordinates, device data, photos, an int Status, Mensagem,
 * timestamps and extra fields. These are plain auto-properties with no change tracking, and Id is
 * the SQLite primary key.
 */
using System;
using System.Collections.Generic;

namespace Weldelia.Models.Usuario
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public partial class UsuarioPerfilModel
    {
        #region "Atributos"
        [System.Runtime.Serialization.DataMemberAttribute()]
        [SQLite.Net.Attributes.PrimaryKey]//SQLite
        public long Id { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Email { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Nome { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Apelido { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Telefone { get; set; }

        /// <summary>
        /// DataNascimento, EstadoId and CidadeId are nullable, so an absent value stays null. The
        /// non-nullable DataCriacao and DataAtualizacao read DateTime.MinValue until set.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public DateTime? DataNascimento { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public long? EstadoId { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Estado { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public long? CidadeId { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Cidade { get; set; }

        /// <summary>
        /// Both coordinates read 0 when unset.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Latitude { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Longitude { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DeviceId { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DeviceModel { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int DeviceOS { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Foto { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FotoMobile { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Status { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Mensagem { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public DateTime DataCriacao { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public DateTime DataAtualizacao { get; set; }

        /// <summary>
        /// No constructor initializes this list, so it is null on a new instance, unlike
        /// UsuarioCadastroModel. Ignore keeps it out of the SQLite table while it still serializes.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [SQLite.Net.Attributes.Ignore]
        public IList<CampoAdicional.CampoAdicionalUsuarioModel> CamposAdicionais { get; set; }
        #endregion
    }
}
