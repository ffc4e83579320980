/*
 * Plain record with a primary-key Id, display Nome and Foto, and a non-nullable DataGostei that
 * reads DateTime.MinValue until set.
 */
using System;

namespace Weldelia.Models.Usuario
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public partial class UsuarioGosteiModel
    {
        #region "Atributos"
        /// <summary>
        /// The same SQLite.Net PrimaryKey attribute as in the sibling models, written by full name.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        [SQLite.Net.Attributes.PrimaryKey]
        public long Id { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Nome { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Foto { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public DateTime DataGostei { get; set; }
        #endregion
    }
}
