/*
 * Holds a user's quiz record: its own Id, the UsuarioId and QuizzId it refers to, Pontos, a
 * whole-number Porcentagem and an update time. All scalar properties write through
 * BaseModel.SetField. Respostas carries the individual QuizzUsuarioRespostaModel items. That list
 * is serialized but ignored by SQLite.Net, so the items travel in the payload without becoming
 * part of this table.
 */
using DLToolkit.PageFactory;
using SQLite.Net.Attributes;
using System;
using System.Collections.Generic;

namespace Weldelia.Models.Quizz
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public partial class QuizzUsuarioModel : BaseModel
    {
        #region "Atributos"
        private long _id;

        private long _usuarioId;

        private long _quizzId;

        private long _pontos;

        /// <summary>
        /// A long holds whole numbers only. A computed 66.7 has to be converted before assignment,
        /// and a cast truncates it to 66.
        /// </summary>
        private long _porcentagem;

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
        public long UsuarioId
        {
            get
            {
                return this._usuarioId;
            }
            set
            {
                SetField(ref this._usuarioId, value, "UsuarioId");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public long QuizzId
        {
            get
            {
                return this._quizzId;
            }
            set
            {
                SetField(ref this._quizzId, value, "QuizzId");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public long Pontos
        {
            get
            {
                return this._pontos;
            }
            set
            {
                SetField(ref this._pontos, value, "Pontos");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public long Porcentagem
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

        /// <summary>
        /// A plain auto-property with no initializer, so it is null until assigned, and setting it
        /// bypasses SetField.
        /// </summary>
        [Ignore]//SQLite
        [System.Runtime.Serialization.DataMemberAttribute()]
        public IList<QuizzUsuarioRespostaModel> Respostas { get; set; }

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
        /// <summary>
        /// Id is padded to four digits and QuizzId to three, so Id 3 with QuizzId 12 prints
        /// "Id=0003, QuizzId=012". Respostas does not appear in the output.
        /// </summary>
        public override string ToString()
        {
            return string.Format("QuizzPerguntaModel: Id={0:0000}, UsuarioId={1}, QuizzId={2:000}, Pontos={3}, Porcentagem={4}, DataAtualizacao={5}",
                                 this.Id,
                                 this.UsuarioId,
                                 this.QuizzId,
                                 this.Pontos,
                                 this.Porcentagem,
                                 this.DataAtualizacao);
        }
        #endregion
    }
}
