/*
 * Status change for one message: its id, a TipoMensagemStatus and an optional update time. Each
 * value is kept in a private field and written through SetField from BaseModel.
 * MensagemStatusDataMobileModel builds on this class and replaces its ToString.
 */
using System;
using System.Runtime.Serialization;
using DLToolkit.PageFactory;

namespace Weldelia.Models.Mensagem
{
    /// <summary>
    /// MensagemStatusMobileModel
    /// </summary>
    [DataContract]
    public class MensagemStatusMobileModel: BaseModel
    {
        #region Fields
        private long _mensagemId;
		[DataMember]
		public long MensagemId 
		{ 
			get { return _mensagemId; }
			set { SetField(ref _mensagemId, value); }
		}
		
		private TipoMensagemStatus _status;
		[DataMember]
		public TipoMensagemStatus Status 
		{ 
			get { return _status; }
			set { SetField(ref _status, value); }
		}
		
		/// <summary>
		/// DataAtualizacao is nullable, so a status without a time stays null instead of taking a
		/// default date.
		/// </summary>
		private DateTime? _dataAtualizacao;
		[DataMember]
		public DateTime? DataAtualizacao 
		{ 
			get { return _dataAtualizacao; }
			set { SetField(ref _dataAtualizacao, value); }
		}
		#endregion
		
        /// <summary>
        /// Constructor
        /// </summary>
        public MensagemStatusMobileModel()
        {
            
        }

		/// <summary>
        /// ToString()
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A status with no time prints "DataAtualizacao=" followed by nothing.
            return string.Format("MensagemStatusMobileModel: MensagemId={0}, Status={1}, DataAtualizacao={2}", 
			                     MensagemId, Status, DataAtualizacao);
        }
    }
}
