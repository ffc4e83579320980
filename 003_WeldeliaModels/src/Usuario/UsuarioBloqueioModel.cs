/*
 * Plain data-contract record that pairs a UsuarioId with a UsuarioBloqueadoId, with display Nome
 * and Foto, an Apagado flag, and creation and update times.
 */
using System;

namespace Weldelia.Models.Usuario
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public partial class UsuarioBloqueioModel
    {
        #region "Atributos"
        /// <summary>
        /// These are bare auto-properties, unlike the BaseModel types, so setting them runs no
        /// SetField logic; PrimaryKey still makes Id the SQLite key.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [SQLite.Net.Attributes.PrimaryKey]//SQLite
        public long Id { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public long UsuarioId { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public long UsuarioBloqueadoId { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Nome { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Foto { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Apagado { get; set; }

        /// <summary>
        /// Both dates are non-nullable and read DateTime.MinValue until set.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public DateTime DataCriacao { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public DateTime DataAtualizacao { get; set; }
        #endregion
    }
}
