/*
 * Data-contract entity for a CadastroAdicional owned by an EmpresaId, with a name, active and
 * deleted flags, an update time and its child items. Scalar properties are stored in the local
 * SQLite table through SetField-backed setters. The Itens list is serialized with the contract but
 * left out of the table.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using DLToolkit.PageFactory;
using SQLite.Net.Attributes;

namespace Weldelia.Models.CadastroAdicional
{
    [DataContract]
    public class CadastroAdicionalModel : BaseModel
    {
        private long _id;
        private long _empresaId;
        private string _nome;
        private bool _ativo;
        private bool _apagado;
        private DateTime _dataAtualizacao;

        public CadastroAdicionalModel()
        {
            // Starts with an empty list so that Itens.Count in ToString works on a freshly
            // constructed instance.
            Itens = new List<CadastroAdicionalItemModel>();
        }

        [DataMember,PrimaryKey]
        public long Id
        {
            get { return _id; }
            set { base.SetField(ref _id, value); }
        }

        [DataMember]
        public long EmpresaId
        {
            get
            {
                return _empresaId;
            }
            set
            {
                base.SetField(ref _empresaId, value);
            }
        }

        [DataMember]
        public string Nome
        {
            get
            {
                return _nome;
            }
            set
            {
                base.SetField(ref _nome, value);
            }
        }

        [DataMember]
        public bool Ativo
        {
            get { return _ativo; }
            set { base.SetField(ref _ativo, value); }
        }

        [DataMember]
        public bool Apagado
        {
            get { return _apagado; }
            set { base.SetField(ref _apagado, value); }
        }

        [DataMember]
        public DateTime DataAtualizacao
        {
            get { return _dataAtualizacao; }
            set { base.SetField(ref _dataAtualizacao, value); }
        }

        /// <summary>
        /// Ignore keeps SQLite from mapping the list to a column, so saving this model stores none
        /// of its items.
        /// </summary>
        [DataMember]
        [SQLite.Net.Attributes.Ignore]
        public List<CadastroAdicionalItemModel> Itens { get; set; }

        /// <summary>
        /// Prints the item count rather than the items themselves.
        /// </summary>
        public override string ToString()
        {
            return string.Format("CadastroAdicionalModel: Id={0}, EmpresaId={1}, Nome={2}, Ativo={3}, Apagado={4}, DataAtualizacao={5}, Total Itens={6}", Id, EmpresaId, Nome, Ativo, Apagado, DataAtualizacao, Itens.Count);
        }
    }
}
