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
    [DataContract( Name = "QuizzModel" )]
    public class QuizzModel : BaseModel
    {
        #region Atributos de Classe

        private long _id;
        private long _empresaId;
        private string _titulo;
        private string _descricao;
        /// <summary>
        /// Null means the quizz has no attachment.
        /// </summary>
        private long? _anexoId;
        private TipoQuizz _tipoQuizz;
        private PublicoAlvoQuizz _publicoAlvo;
        private DateTime _dataInicial;
        private DateTime _dataFinal;
        private bool _perguntasAleatorias;
        private bool _exibirResultado;
        private int _totalPerguntas;
        private int _totalRespostasUsuarios;
        private int _pontos;
        private decimal _porcentagem;
        private bool _ativo;
        private bool _apagado;
        private DateTime _dataCriacao;
        private DateTime _dataAtualizacao;
        private StatusQuizz _status;
        /// <summary>
        /// Backs Sincronizado, which is stored locally along with the rest of the quizz.
        /// </summary>
        private bool _sincronizado;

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
        /// Empresa Id
        /// </summary>
        [DataMember]
        public long EmpresaId
        {
            get { return _empresaId; }
            set { SetField( ref _empresaId, value ); }
        }

        /// <summary>
        /// Título do Quizz
        /// </summary>
        [DataMember]
        public string Titulo
        {
            get { return _titulo; }
            set { SetField( ref _titulo, value ); }
        }

        /// <summary>
        /// Descrição ou conteúdo do quizz
        /// </summary>
        [DataMember]
        public string Descricao
        {
            get { return _descricao; }
            set { SetField( ref _descricao, value ); }
        }

        /// <summary>
        /// AnexoId. 
        /// </summary>
        [DataMember]
        public long? AnexoId
        {
            get { return _anexoId; }
            set { SetField( ref _anexoId, value ); }
        }

        /// <summary>
        /// Tipo do quizz
        /// </summary>
        [DataMember]
        public TipoQuizz TipoQuizz
        {
            get { return _tipoQuizz; }
            set { SetField( ref _tipoQuizz, value ); }
        }

        /// <summary>
        /// Define a quem se destina o quizz
        /// </summary>
        [DataMember]
        public PublicoAlvoQuizz PublicoAlvo
        {
            get { return _publicoAlvo; }
            set { SetField( ref _publicoAlvo, value ); }
        }

        /// <summary>
        /// Data/Hora de inicio do quizz
        /// </summary>
        [DataMember]
        public DateTime DataInicial
        {
            get { return _dataInicial; }
            set { SetField( ref _dataInicial, value ); }
        }

        /// <summary>
        /// Data/Hora do final do quizz
        /// </summary>
        [DataMember]
        public DateTime DataFinal
        {
            get { return _dataFinal; }
            set { SetField( ref _dataFinal, value ); }
        }

        /// <summary>
        /// Se tem perguntas aleatórias ou se mantem sempre a mesma ordem.
        /// </summary>
        [DataMember]
        public bool PerguntasAleatorias
        {
            get { return _perguntasAleatorias; }
            set { SetField( ref _perguntasAleatorias, value ); }
        }

        /// <summary>
        /// When false the result is not meant to be shown to the user after answering.
        /// </summary>
        [DataMember]
        public bool ExibirResultado
        {
            get { return _exibirResultado; }
            set { SetField( ref _exibirResultado, value ); }
        }

       
        /// <summary>
        /// Quantidade de perguntas que o quizz tem. 
        /// </summary>
        [DataMember]
        public int TotalPerguntas
        {
            get { return _totalPerguntas; }
            set { SetField( ref _totalPerguntas, value ); }
        }

        /// <summary>
        /// Número de respostas só do usuario. Caso ele queira refazer o quiz temos que contabilizar o total de vezes 
        /// e o maior resultado dentre essas vezes e ele poderá fazer o quiz até essa quantidade de vezes. 
        /// </summary>
        [DataMember]
        public int TotalRespostasUsuarios
        {
            get { return _totalRespostasUsuarios; }
            set { SetField( ref _totalRespostasUsuarios, value ); }
        }

        /// <summary>
        /// Pontuação total
        /// </summary>
        [DataMember]
        public int Pontos
        {
            get { return _pontos; }
            set { SetField( ref _pontos, value ); }
        }

        /// <summary>
        /// Este campo é usado para IPM/IPG pois não temos como saber a quantidade de pontos do quiz que cada um
        /// se diz já ter usuários totais + quantidade de respostas totais pelos usuários para saber se foi 100%
        /// em cima disto vamos fazer a porcentagem. Este atributo não leva em consideração o totalRespostas do quizz
        /// pois é muito menos que a soma da quantidade de respostas dada por cada usuario multiplicado pela quantidade de perguntas. 
        /// </summary>
        [DataMember]
        public decimal Porcentagem
        {
            get { return _porcentagem; }
            set { SetField( ref _porcentagem, value ); }
        }

        /// <summary>
        /// Status em que o quizz se encontra 
        /// </summary>
        [DataMember]
        public StatusQuizz Status
        {
            get { return _status; }
            set { SetField( ref _status, value ); }
        }

        /// <summary>
        /// Stored locally with the quizz, so it can record whether the local copy has been sent to
        /// the server.
        /// </summary>
        [DataMember]
        public bool Sincronizado
        {
            get { return _sincronizado; }
            set { SetField( ref _sincronizado, value ); }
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
        public DateTime DataCriacao
        {
            get { return _dataCriacao; }
            set { SetField( ref _dataCriacao, value ); }
        }

        [DataMember]
        public DateTime DataAtualizacao
        {
            get { return _dataAtualizacao; }
            set { SetField( ref _dataAtualizacao, value ); }
        }

        /// <summary>
        /// Ignore keeps the question list out of the quizz table; questions live in their own table
        /// and are linked by QuizzPerguntaModel.QuizzId.
        /// </summary>
        [Ignore]
        [DataMember]
        public List<QuizzPerguntaModel> Perguntas { get; set; }

        /// <summary>
        /// Id is padded to four digits and EmpresaId to three, so Id 5 and EmpresaId 2 print as
        /// 0005 and 002.
        /// </summary>
        public override string ToString()
        {
            return
                string.Format(
                    "QuizzModel: Id={0:0000}, EmpresaId={1:000}, Titulo={2}, Início={3}, Fim={4}, AnexoId={5}, TipoQuizz={6}, PublicoAlvo={7}, TotalPerguntas={8}, TotalRespostasUsuarios={9}, Ativo={10}, Apagado={11}, DataCriacao={12}, DataAtualizacao={13}", Id, EmpresaId, Titulo, DataInicial, DataFinal, AnexoId, TipoQuizz, PublicoAlvo, TotalPerguntas, TotalRespostasUsuarios, Ativo, Apagado, DataCriacao, DataAtualizacao );
        }
    }
}
