/*
 * Holds one selected answer as three long references (QuizzUsuarioId, QuizzPerguntaId,
 * QuizzPerguntaRespostaId), plus its own primary-key Id and an update time.
 * QuizzUsuarioModel.Respostas is a list of this type. Every property writes through
 * BaseModel.SetField with its name literal.
 */
using DLToolkit.PageFactory;
using SQLite.Net.Attributes;
using System;

namespace Weldelia.Models.Quizz
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public partial class QuizzUsuarioRespostaModel : BaseModel
    {
        #region "Atributos"
        private long _id;

        /// <summary>
        /// All reference fields are non-nullable longs, so an instance not yet tied to its related
        /// rows carries 0 in them rather than null.
        /// </summary>
        private long _quizzUsuarioId;

        private long _quizzPerguntaId;

        private long _quizzPerguntaRespostaId;

        private DateTime _dataAtualizacao;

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
        public long QuizzUsuarioId
        {
            get
            {
                return this._quizzUsuarioId;
            }
            set
            {
                SetField(ref this._quizzUsuarioId, value, "QuizzUsuarioId");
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
        public long QuizzPerguntaRespostaId
        {
            get
            {
                return this._quizzPerguntaRespostaId;
            }
            set
            {
                SetField(ref this._quizzPerguntaRespostaId, value, "QuizzPerguntaRespostaId");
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
            // Id is padded to four digits and QuizzPerguntaId to three. For example, Id 15 with
            // QuizzPerguntaId 4 prints "Id=0015, QuizzUsuarioId=…, QuizzPerguntaId=004". The other
            // ids print unpadded.
            return string.Format("QuizzPerguntaModel: Id={0:0000}, QuizzUsuarioId={1}, QuizzPerguntaId={2:000}, QuizzPerguntaRespostaId={3}, DataAtualizacao={4}",
                                 this.Id,
                                 this.QuizzUsuarioId,
                                 this.QuizzPerguntaId,
                                 this.QuizzPerguntaRespostaId,
                                 this.DataAtualizacao);
        }
        #endregion
    }
}
