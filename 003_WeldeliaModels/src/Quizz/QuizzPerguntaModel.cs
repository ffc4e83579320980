/*
 * Models one quiz question for the mobile app, serialized as a data contract and stored in SQLite
 * keyed by Id and linked to its quiz through QuizzId. Each property writes its private field
 * through SetField from BaseModel. The answer options in Respostas are serialized but kept out of
 * the table, so after a local read they must be loaded separately.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using DLToolkit.PageFactory;
using SQLite.Net.Attributes;

namespace Weldelia.Models.Quizz
{
    /// <summary>
    /// Modelo principal
    /// </summary>
    [DataContract( Name = "QuizzPerguntaModel" )]
    public class QuizzPerguntaModel : BaseModel
    {
        #region Atributos de Classe

        /// <summary>
        /// Backing fields; write them through the properties so SetField is not bypassed.
        /// </summary>
        private long _id;
        private long _quizzId;
        private string _pergunta;
        private int _ordem;
        private int _peso;
        private int _totalRespostas;
        private bool _ativo;
        private bool _apagado;
        private DateTime _dataAtualizacao;
        /// <summary>
        /// The only nullable field, so it can hold null to mark that no value is set, distinct from
        /// 0.
        /// </summary>
        private long? _minhaResposta;
        private bool _minhaRespostaEstaCorreta;

        #endregion

        /// <summary>
        /// Identificador da Entidade.
        /// </summary>
        [DataMember]
        [PrimaryKey]
        public long Id
        {
            get { return _id; }
            set { SetField( ref _id, value ); }
        }

        /// <summary>
        /// Quizz
        /// </summary>
        [DataMember]
        public long QuizzId
        {
            get { return _quizzId; }
            set { SetField( ref _quizzId, value ); }
        }

        /// <summary>
        /// Pergunta
        /// </summary>
        [DataMember]
        public string Pergunta
        {
            get { return _pergunta; }
            set { SetField( ref _pergunta, value ); }
        }

        /// <summary>
        /// Ordem
        /// </summary>
        [DataMember]
        public int Ordem
        {
            get { return _ordem; }
            set { SetField( ref _ordem, value ); }
        }

        /// <summary>
        /// Peso que vale para IPM/IPG
        /// </summary>
        [DataMember]
        public int Peso
        {
            get { return _peso; }
            set { SetField( ref _peso, value ); }
        }

        /// <summary>
        /// Total de respostas totais. ponderadas ou não, dadas pelos usuarios.
        /// </summary>
        [DataMember]
        public int TotalRespostas
        {
            get { return _totalRespostas; }
            set { SetField( ref _totalRespostas, value ); }
        }

        /// <summary>
        /// Ativo?
        /// </summary>
        [DataMember]
        public bool Ativo
        {
            get { return _ativo; }
            set { SetField( ref _ativo, value ); }
        }

        /// <summary>
        /// Apagado?
        /// </summary>
        [DataMember]
        public bool Apagado
        {
            get { return _apagado; }
            set { SetField( ref _apagado, value ); }
        }

        [DataMember]
        public DateTime DataAtualizacao
        {
            get { return _dataAtualizacao; }
            set { SetField( ref _dataAtualizacao, value ); }
        }

        public override string ToString()
        {
            // Custom formats pad numbers: Id 7 prints as 0007 and QuizzId 42 as 042, while longer
            // values such as 12345 print in full. MinhaResposta, MinhaRespostaEstaCorreta,
            // TotalRespostas and Respostas are not printed.
            return
                string.Format(
                    "QuizzPerguntaModel: Id={0:0000}, QuizzId={1:000}, Pergunta={2}, Peso={3}, Ordem={4}, Ativo={5}, Apagado={6}, DataAtualizacao={7}", Id, QuizzId, Pergunta, Peso, Ordem, Ativo, Apagado, DataAtualizacao );
        }

        /// <summary>
        /// Declared after ToString but mapped like the other properties: stored as a column and
        /// serialized.
        /// </summary>
        [DataMember]
        public long? MinhaResposta
        {
            get { return _minhaResposta; }
            set { SetField( ref _minhaResposta, value ); }
        }

        [DataMember]
        public bool MinhaRespostaEstaCorreta
        {
            get { return _minhaRespostaEstaCorreta; }
            set { SetField( ref _minhaRespostaEstaCorreta, value ); }
        }

        /// <summary>
        /// [Ignore] keeps the answer list out of the SQLite table; it stays null until assigned,
        /// since no constructor creates it.
        /// </summary>
        [DataMember]
        [Ignore]
        public List<QuizzPerguntaRespostaModel> Respostas { get; set; }
    }
}
