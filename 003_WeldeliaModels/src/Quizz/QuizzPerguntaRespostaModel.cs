/*
 * Holds one Resposta row of a quiz question as a change-tracked model whose properties all write
 * through BaseModel.SetField with their own name literal. Id is the SQLite primary key, and
 * QuizzPerguntaId holds the related question's id as a long. TotalRespostas and Porcentagem sit
 * next to the stored fields as grid figures. They carry no Ignore attribute, so SQLite.Net maps
 * them as columns too. ToString produces a zero-padded one-line summary.
 */
using DLToolkit.PageFactory;
using SQLite.Net.Attributes;
using System;

namespace Weldelia.Models.Quizz
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public partial class QuizzPerguntaRespostaModel : BaseModel
    {
        #region "Atributos"
        private long _id;

        private long _quizzPerguntaId;

        private string _resposta;

        private int _ordem;

        /// <summary>
        /// Correta, Ativo and Apagado are plain bools, so all three read false on a new instance
        /// until set.
        /// </summary>
        private bool _correta;

        private bool _ativo;

        private bool _apagado;

        /// <summary>
        /// Non-nullable, so an unset value reads DateTime.MinValue rather than null.
        /// </summary>
        private DateTime _dataAtualizacao;

        /* Campos para grid */
        private int _totalRespostas;

        /// <summary>
        /// Decimal keeps a figure such as 33.33 exact, with no binary floating-point rounding.
        /// </summary>
        private decimal _porcentagem;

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
                SetField(ref this._id, value, "Id");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public long QuizzPerguntaId
        {
            get
            {
                return this._quizzPerguntaId;
            }
            set
            {
                SetField(ref this._quizzPerguntaId, value, "QuizzPerguntaId");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Resposta
        {
            get
            {
                return this._resposta;
            }
            set
            {
                SetField(ref this._resposta, value, "Resposta");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Ordem
        {
            get
            {
                return this._ordem;
            }
            set
            {
                SetField(ref this._ordem, value, "Ordem");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Correta
        {
            get
            {
                return this._correta;
            }
            set
            {
                SetField(ref this._correta, value, "Correta");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int TotalRespostas
        {
            get
            {
                return this._totalRespostas;
            }
            set
            {
                SetField(ref this._totalRespostas, value, "TotalRespostas");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Porcentagem
        {
            get
            {
                return this._porcentagem;
            }
            set
            {
                SetField(ref this._porcentagem, value, "Porcentagem");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Ativo
        {
            get
            {
                return this._ativo;
            }
            set
            {
                SetField(ref this._ativo, value, "Ativo");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Apagado
        {
            get
            {
                return this._apagado;
            }
            set
            {
                SetField(ref this._apagado, value, "Apagado");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public DateTime DataAtualizacao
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
        #endregion

        #region "Overrides"
        public override string ToString()
        {
            // The format {0:0000} pads Id to at least four digits and {1:000} pads QuizzPerguntaId
            // to three. For example, Id 42 with QuizzPerguntaId 7 prints as "Id=0042,
            // QuizzPerguntaId=007", while wider numbers such as 12345 print in full.
            // TotalRespostas and Porcentagem are not part of this text.
            return string.Format("QuizzPerguntaModel: Id={0:0000}, QuizzPerguntaId={1:000}, Resposta={2}, Ordem={3}, Correta={4}, Ativo={5}, Apagado={6}, DataAtualizacao={7}",
                                 this.Id,
                                 this.QuizzPerguntaId,
                                 this.Resposta,
                                 this.Ordem,
                                 this.Correta,
                                 this.Ativo,
                                 this.Apagado,
                                 this.DataAtualizacao);
        }
        #endregion
    }
}
