/*
 * Data-contract entity holding the value that one UsuarioId entered for one CampoAdicionalId, with
 * a deleted flag and an update time. Id is the SQLite primary key, and every setter goes through
 * the base model's SetField.
 */
using System;
using System.Runtime.Serialization;
using DLToolkit.PageFactory;
using SQLite.Net.Attributes;

namespace Weldelia.Models.CampoAdicional
{
	[DataContract]
	public class CampoAdicionalUsuarioModel : BaseModel
	{
		private long _id;
		private long _campoAdicionalId;
		private long _usuarioId;
		/// <summary>
		/// The value is plain text whatever the field's type is; nothing here parses or checks it.
		/// </summary>
		private string _valor;
		private bool _apagado;
		private DateTime _dataAtualizacao;

		public CampoAdicionalUsuarioModel()
		{

		}

		/// <summary>
		/// PrimaryKey makes Id the local table key; duplicate Ids conflict on insert.
		/// </summary>
		[DataMember, PrimaryKey]
		public long Id
		{
			get { return _id; }
			set { base.SetField(ref _id, value); }
		}

		[DataMember]
		public long CampoAdicionalId
		{
			get { return _campoAdicionalId; }
			set { base.SetField(ref _campoAdicionalId, value); }
		}

		[DataMember]
		public long UsuarioId
		{
			get
			{
				return _usuarioId;
			}
			set
			{
				base.SetField(ref _usuarioId, value);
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
            // Formats the six properties in declaration order.
            return string.Format("CadastroAdicionalModel: Id={0}, CampoAdicionalId={1}, UsuarioId={2}, Valor={3}, CadastroAdicionalIdApagado={4}, DataAtualizacao={5}", Id, CampoAdicionalId, UsuarioId, Valor, Apagado, DataAtualizacao);
		}
	}
}
