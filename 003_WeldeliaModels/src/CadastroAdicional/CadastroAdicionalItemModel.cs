/*
 * Data-contract entity for one item of a CadastroAdicional, holding its value, display order,
 * deleted flag and update time, keyed by Id in the local SQLite table. Every setter routes through
 * SetField from the DLToolkit.PageFactory base model instead of writing the backing field
 * directly. ToString formats all six values on one line.
 */
using System;
using System.Runtime.Serialization;
using DLToolkit.PageFactory;
using SQLite.Net.Attributes;

namespace Weldelia.Models.CadastroAdicional
{
    [DataContract]
    public class CadastroAdicionalItemModel : BaseModel
    {
        private long _id;
        private long _cadastroAdicionalId;
        private string _valor;
        private int _ordemExibicao;
        private bool _apagado;
        private DateTime _dataAtualizacao;

        public CadastroAdicionalItemModel()
        {

        }

        /// <summary>
        /// PrimaryKey makes Id the SQLite table key, so inserting two items with the same Id
        /// conflicts.
        /// </summary>
        [DataMember, PrimaryKey]
        public long Id
        {
            get { return _id; }
            // Writes go through SetField so the base class sees every change; assigning _id
            // directly would bypass it.
            set { base.SetField(ref _id, value); }
        }

        [DataMember]
        public long CadastroAdicionalId
        {
            get
            {
                return _cadastroAdicionalId;
            }
            set
            {
                base.SetField(ref _cadastroAdicionalId, value);
            }
        }

        [DataMember]
        public string Valor
        {
            get
            {
                return _valor;
            }
            set
            {
                base.SetField(ref _valor, value);
            }
        }

        [DataMember]
        public int OrdemExibicao
        {
            get
            {
                return _ordemExibicao;
            }
            set
            {
                base.SetField(ref _ordemExibicao, value);
            }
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

        public override string ToString()
        {
            // string.Format uses the current culture, so the text of DataAtualizacao varies with
            // the device locale.
            return string.Format("CadastroAdicionalModel: Id={0}, CadastroAdicionalId={1}, Valor={2}, OrdemExibicao={3}, Apagado={4}, DataAtualizacao={5}", Id, CadastroAdicionalId, Valor, OrdemExibicao, Apagado, DataAtualizacao);
        }
    }
}
