/*
 * Plain data-contract record that pairs a UsuarioId with a UsuarioFavoritoId, with display Nome
 * and Foto, an Apagado flag, and creation and update times.
 */
using System;

namespace Weldelia.Models.Usuario
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public partial class UsuarioFavoritoModel
    {
        #region "Atributos"
        /// <summary>
        /// Bare auto-properties with no SetField involvement; PrimaryKey makes Id the SQLite key.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [SQLite.Net.Attributes.PrimaryKey]//SQLite
        public long Id { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public long UsuarioId { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public long UsuarioFavoritoId { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Nome { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Foto { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Apagado { get; set; }

        /// <summary>
        /// Non-nullable dates, so both read DateTime.MinValue until assigned.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public DateTime DataCriacao { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public DateTime DataAtualizacao { get; set; }
        #endregion
    }
}
