/*
 * Represents a user as a change-tracked model. All twelve properties read a private field, write
 * through BaseModel.SetField with their own name literal, and are DataMember-serialized. Id is the
 * SQLite primary key. The others mix display strings (Nome, Foto, FotoMobile, Localizacao,
 * Mensagem), a decimal Distancia, the bool flags OnLine, Sincronizado and Gostei, a TotalGostei
 * count and a nullable update time.
 */
using DLToolkit.PageFactory;
using SQLite.Net.Attributes;
using System;

namespace Weldelia.Models.Usuario
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public partial class UsuarioModel : BaseModel
    {
        private long _id;

        private string _nome;

        private string _foto;

        private string _fotoMobile;

        private string _localizacao;

        /// <summary>
        /// Decimal holds a value such as 1.5 exactly. Nothing in this class computes it; the value
        /// is only stored and passed through.
        /// </summary>
        private decimal _distancia;

        private string _mensagem;

        private bool _onLine;

        /// <summary>
        /// DataAtualizacao is the only Nullable property here, so an unset update time is null
        /// rather than DateTime.MinValue.
        /// </summary>
        private Nullable<System.DateTime> _dataAtualizacao;

        /// <summary>
        /// OnLine, Sincronizado and Gostei read false and TotalGostei reads 0 on a new instance.
        /// Gostei and TotalGostei are set independently of each other.
        /// </summary>
        private bool _sincronizado;

        private bool _gostei;

        private int _totalGostei;

        /// <summary>
        /// Does nothing beyond the field defaults.
        /// </summary>
        public UsuarioModel()
        {
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        [PrimaryKey]//SQLite
        public long Id
        {
            get
            {
                return this._id;
            }
            set
            {
                // Every assignment goes through SetField, even when the value is unchanged;
                // whether an equal value is skipped depends on BaseModel.
                SetField(ref this._id, value, "Id");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Nome
        {
            get
            {
                return this._nome;
            }
            set
            {
                SetField(ref this._nome, value, "Nome");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Foto
        {
            get
            {
                return this._foto;
            }
            set
            {
                SetField(ref this._foto, value, "Foto");
            }
        }  

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FotoMobile
        {
            get
            {
                return this._fotoMobile;
            }
            set
            {
                SetField(ref this._fotoMobile, value, "FotoMobile");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Localizacao
        {
            get
            {
                return this._localizacao;
            }
            set
            {
                SetField(ref this._localizacao, value, "Localizacao");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Distancia
        {
            get
            {
                return this._distancia;
            }
            set
            {
                SetField(ref this._distancia, value, "Distancia");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Mensagem
        {
            get
            {
                return this._mensagem;
            }
            set
            {
                SetField(ref this._mensagem, value, "Mensagem");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool OnLine
        {
            get
            {
                return this._onLine;
            }
            set
            {
                SetField(ref this._onLine, value, "OnLine");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<System.DateTime> DataAtualizacao
        {
            get
            {
                return this._dataAtualizacao;
            }
            set
            {
                SetField(ref this._dataAtualizacao, value, "DataAtualizacao");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Sincronizado
        {
            get
            {
                return this._sincronizado;
            }
            set
            {
                SetField(ref this._sincronizado, value, "Sincronizado");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Gostei
        {
            get
            {
                return this._gostei;
            }
            set
            {
                SetField(ref this._gostei, value, "Gostei");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int TotalGostei
        {
            get
            {
                return this._totalGostei;
            }
            set
            {
                SetField(ref this._totalGostei, value, "TotalGostei");
            }
        }
    }
}
