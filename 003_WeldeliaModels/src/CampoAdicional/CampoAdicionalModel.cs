/*
 * Data-contract entity for an additional field defined per EmpresaId, holding its group, label,
 * TipoCampo, whether it is mandatory, its display order, active and deleted flags, and update
 * time. Every setter goes through SetField from the DLToolkit.PageFactory base model, and Id is
 * the SQLite primary key. CadastroAdicionalId is nullable, so a field may have none.
 */
using System;
using System.Runtime.Serialization;
using DLToolkit.PageFactory;
using SQLite.Net.Attributes;

namespace Weldelia.Models.CampoAdicional
{
    [DataContract]
    public class CampoAdicionalModel : BaseModel
    {
        private long _id;
        private long _empresaId;
        private string _grupo;
        private string _label;
        /// <summary>
        /// The setter accepts any TipoCampo value without checking it.
        /// </summary>
        private TipoCampo _tipoCampoAdicional;
        /// <summary>
        /// Nullable, so null is kept as it is; the other ids default to 0 when unset.
        /// </summary>
        private long? _cadastroAdicionalId;
        private bool _obrigatorio;
        /// <summary>
        /// A plain int; nothing in this class sorts by it or keeps the values unique.
        /// </summary>
        private int _ordemExibicao;
        private bool _ativo;
        private bool _apagado;
        private DateTime _dataAtualizacao;

        public CampoAdicionalModel()
        {

        }

        [DataMember,PrimaryKey]
        public long Id
        {
            get { return _id; }
            // Routes the write through SetField, as every property below does.
            set { base.SetField(ref _id, value); }
        }

        [DataMember]
        public long EmpresaId
        {
            get { return _empresaId; }
            set { base.SetField(ref _empresaId, value); }
        }

        [DataMember]
        public string Grupo
        {
            get { return _grupo; }
            set { base.SetField(ref _grupo, value); }
        }

        [DataMember]
        public string Label
        {
            get { return _label; }
            set { base.SetField(ref _label, value); }
        }

        [DataMember]
        public TipoCampo TipoCampoAdicional
        {
            get { return _tipoCampoAdicional; }
            set { base.SetField(ref _tipoCampoAdicional, value); }
        }

        [DataMember]
        public long? CadastroAdicionalId
        {
            get { return _cadastroAdicionalId; }
            set { base.SetField(ref _cadastroAdicionalId, value); }
        }

        [DataMember]
        public bool Obrigatorio
        {
            get { return _obrigatorio; }
            set { base.SetField(ref _obrigatorio, value); }
        }

        [DataMember]
        public int OrdemExibicao
        {
            get { return _ordemExibicao; }
            set { base.SetField(ref _ordemExibicao, value); }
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

        public override string ToString()
        {
            // Formats all eleven properties; a null CadastroAdicionalId prints as empty text.
            return string.Format("CadastroAdicionalModel: Id={0}, EmpresaId={1}, Grupo={2}, Label={3}, TipoCampoAdicional={4}, CadastroAdicionalId={5}, Obrigatorio={6}, OrdemExibicao={7}, Ativo={8}, Apagado={9}, DataAtualizacao={10}", Id, EmpresaId, Grupo, Label, TipoCampoAdicional, CadastroAdicionalId, Obrigatorio, OrdemExibicao, Ativo, Apagado, DataAtualizacao);
        }
    }
}
