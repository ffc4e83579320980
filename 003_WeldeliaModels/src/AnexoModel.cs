/*
 * Holds one attachment record as a change-tracked model. Each of the nine properties reads its
 * private field and writes through SetField inherited from BaseModel, passing the field by
 * reference and the property's own name as a string. The DataContract and DataMember attributes
 * put every property into data-contract serialization, and the SQLite.Net PrimaryKey attribute
 * makes Id the table key. Size, both dimensions and both timestamps are Nullable, so an absent
 * value stays null instead of becoming 0 or DateTime.MinValue. ToString builds a one-line text
 * dump of most fields.
 */
using DLToolkit.PageFactory;
using SQLite.Net.Attributes;
using System;

namespace Weldelia.Models
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public partial class AnexoModel : BaseModel
    {
        /// <summary>
        /// Backing field for Id; as a long it reads 0 until something assigns it.
        /// </summary>
        private long _id;

        private TipoAnexo _tipoAnexo;

        private string _path;

        private string _foto;

        /// <summary>
        /// Nullable dimension, so a real 0 and "no value" stay distinguishable.
        /// </summary>
        private Nullable<int> _alturaAnexo;

        private Nullable<int> _larguraAnexo;

        /// <summary>
        /// Nullable&lt;long&gt; keeps an unknown size as null rather than 0, and a long holds sizes
        /// beyond the int range.
        /// </summary>
        private Nullable<long> _tamanhoAnexo;

        /// <summary>
        /// Both timestamps are Nullable, unlike the non-nullable DataAtualizacao in the quiz
        /// models, so an unset date reads null here.
        /// </summary>
        private Nullable<System.DateTime> _dataCriacao;

        private Nullable<System.DateTime> _dataAtualizacao;

        /// <summary>
        /// PrimaryKey makes Id the SQLite.Net table key, so two stored rows cannot share the same
        /// Id.
        /// </summary>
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
                // The name literal given to SetField matches the property name; keep the two in
                // step if a property is renamed.
                SetField(ref this._id, value, "Id");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public TipoAnexo TipoAnexo
        {
            get
            {
                return this._tipoAnexo;
            }
            set
            {
                SetField(ref this._tipoAnexo, value, "TipoAnexo");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Path
        {
            get
            {
                return this._path;
            }
            set
            {
                SetField(ref this._path, value, "Path");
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
        public Nullable<int> AlturaAnexo
        {
            get
            {
                return this._alturaAnexo;
            }
            set
            {
                SetField(ref this._alturaAnexo, value, "AlturaAnexo");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<int> LarguraAnexo
        {
            get
            {
                return this._larguraAnexo;
            }
            set
            {
                SetField(ref this._larguraAnexo, value, "LarguraAnexo");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<long> TamanhoAnexo
        {
            get
            {
                return this._tamanhoAnexo;
            }
            set
            {
                SetField(ref this._tamanhoAnexo, value, "TamanhoAnexo");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<System.DateTime> DataCriacao
        {
            get
            {
                return this._dataCriacao;
            }
            set
            {
                SetField(ref this._dataCriacao, value, "DataCriacao");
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

        /// <summary>
        /// string.Format writes a null Nullable argument as an empty string, so an attachment with
        /// no DataCriacao prints "DataCriacao: ," without throwing, and dates use the current
        /// culture's default format.
        /// </summary>
        public override string ToString()
        {
            return string.Format("AnexoModel: Id: {0}, TipoAnexo: {1}, Path: {2}, Foto: {3}, LarguraAnexo: {4}, TamanhoAnexo: {5}, DataCriacao: {6}, DataAtualizacao: {7}",
                                 this.Id,
                                 this.TipoAnexo,
                                 this.Path,
                                 this.Foto,
                                 this.LarguraAnexo,
                                 this.TamanhoAnexo,
                                 this.DataCriacao,
                                 this.DataAtualizacao);
        }
    }
}
