/*
 * Data-contract company model with identity, city and state text, contact data, a public message,
 * permission flags, an update time and Namespace, keyed by Id in SQLite. Its modules, additional
 * fields and CadastrosAdicionais travel with it as lists but are left out of the company row.
 */
using System;
using System.Runtime.Serialization;
using Weldelia.Models.CampoAdicional;
using Weldelia.Models.CadastroAdicional;
using Weldelia.Models.Modulo;
using System.Collections.Generic;
using SQLite.Net.Attributes;

namespace Weldelia.Models.Empresa
{
    [DataContract]
    public class EmpresaMobileModel
    {
        public EmpresaMobileModel()
        {
            // The lists start empty, so a model built in code can be filled with Add without null
            // checks.
            Modulos = new List<ModuloEmpresaMobileModel>();
            CamposAdicionais = new List<CampoAdicionalModel>();
            CadastrosAdicionais = new List<CadastroAdicionalModel>();
        }

        [DataMember, PrimaryKey]
        public long Id { get; set; }

        [DataMember]
        public string Nome { get; set; }

        /// <summary>
        /// Nullable; Cidade and Estado are separate text properties, not derived from it.
        /// </summary>
        [DataMember]
        public long? CidadeId { get; set; }

        [DataMember]
        public string Foto { get; set; }

        [DataMember]
        public string LogoWebApp { get; set; }

        [DataMember]
        public string Cidade { get; set; }

        [DataMember]
        public string Estado { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string Site { get; set; }

        [DataMember]
        public string Telefone { get; set; }

        [DataMember]
        public string MensagemPublica { get; set; }

        [DataMember]
        public bool PermitirCadastro { get; set; }

        [DataMember]
        public bool PermitirAnexoChat { get; set; }

        [DataMember]
        public DateTime DataAtualizacao { get; set; }

        [DataMember]
        public string Namespace { get; set; }

        /// <summary>
        /// Ignore keeps SQLite from mapping these lists, so storing the company row saves none of
        /// them.
        /// </summary>
        [DataMember]
        [SQLite.Net.Attributes.Ignore]
        public List<ModuloEmpresaMobileModel> Modulos { get; set; }

        [DataMember]
        [SQLite.Net.Attributes.Ignore]
        public List<CampoAdicionalModel> CamposAdicionais { get; set; }

        [DataMember]
        [SQLite.Net.Attributes.Ignore]
        public List<CadastroAdicionalModel> CadastrosAdicionais { get; set; }
    }
}
