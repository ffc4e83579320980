/*
 * Pairs an Id with a list of pending ModuloSistema entries. Both constructors create an empty
 * list, so ModulosPendentes is not null on a freshly built instance.
 */
using System.Collections.Generic;

namespace Weldelia.Models.Usuario
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public partial class UsuarioSincronizacaoModel
    {
        #region "Construtor"
        /// <summary>
        /// Leaves Id at 0.
        /// </summary>
        public UsuarioSincronizacaoModel()
        {
            this.ModulosPendentes = new List<ModuloSistema>();
        }

        public UsuarioSincronizacaoModel(long id)
        {
            this.Id = id;
            this.ModulosPendentes = new List<ModuloSistema>();
        }
        #endregion

        #region "Atributos"
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long Id { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public IList<ModuloSistema> ModulosPendentes { get; set; }
        #endregion
    }
}
