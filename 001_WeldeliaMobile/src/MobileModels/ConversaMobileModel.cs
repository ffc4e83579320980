using SQLite.Net.Attributes;
using Xamarin.Forms;
using Weldelia.Mobile.Helpers;
using Weldelia.Models;
using Weldelia.Models.Mensagem;

namespace Weldelia.Mobile.MobileModels
{
    /// <summary>
    /// Chat list entry built on ConversaModel; adds display-only values that SQLite skips through
    /// [Ignore].
    /// </summary>
    public class ConversaMobileModel : ConversaModel
    {

        private MensagemMobileModel _ultimaMensagem;
        private Color _ultimaMensagemCor;

        public ConversaMobileModel()
        {
            // Derived properties have no setter of their own, so a change to a source property
            // must raise their names here or bound views keep stale text.
            this.PropertyChanged += (sender, args) =>
            {
                switch (args.PropertyName)
                {
                    // A new last message changes its preview text, its date and the unread label
                    // together.
                    case "UltimaMensagem":
                        OnPropertyChanged("UltimaMensagemTexto");
                        OnPropertyChanged("UltimaMensagemData");
                        OnPropertyChanged("MensagensNaoLidas");
                        break;
                    case "OnLine":
                        OnPropertyChanged("MostrarOnLine");
                        OnPropertyChanged("OnlineImage");
                        break;
                    case "TotalMensagensNaoLidas":
                        OnPropertyChanged("MensagensNaoLidas");
                        break;
                }
            };
        }

        #region [ IgnoreAttribute ]

        /// <summary>
        /// Ignored properties are not stored in SQLite; they are rebuilt in memory for binding.
        /// </summary>
        [Ignore]
        public MensagemMobileModel UltimaMensagem
        {
            get { return _ultimaMensagem; }
            set { SetField(ref _ultimaMensagem, value); }
        }
        [Ignore]
        public Color UltimaMensagemCor
        {
            get { return _ultimaMensagemCor; }
            set { SetField(ref _ultimaMensagemCor, value); }
        }
        [Ignore]
        public string UltimaMensagemTexto
        {
            // The getter also sets UltimaMensagemCor as a side effect, so the colour is only
            // current after the text has been read.
            get
            {
                if (UltimaMensagem != null)
                {
                    // A sent message is greyed lighter (#999999) until the other side has read it,
                    // then shown darker (#666666).
                    if (UltimaMensagem.Tipo == TipoMensagem.Enviada)
                    {
                        UltimaMensagemCor = UltimaMensagem.UsuarioStatus == TipoMensagemStatus.Lida
                            ? Color.FromHex("#666666")
                            : Color.FromHex("#999999");

                        // An attachment is shown by its type name in place of the message text.
                        return string.Format(FormatHelper.GetString("MensagemVoce"),
                            UltimaMensagem.Anexo == null
                                ? UltimaMensagem.Texto
                                : FormatHelper.GetAnexoString(UltimaMensagem.Anexo.TipoAnexo));
                    }

                    UltimaMensagemCor = Color.FromHex("#666666");
                    // In a one-to-one chat the "MensagemEle" template gets the body; in a group
                    // the template itself is replaced by "Sender: body", so the body argument is
                    // passed but not used.
                    return string.Format(
                        Tipo == TipoConversa.Single
                            ? FormatHelper.GetString("MensagemEle")
                            : string.Format("{0}: {1}", UltimaMensagem.Remetente,
                                UltimaMensagem.Anexo == null
                                    ? UltimaMensagem.Texto
                                    : FormatHelper.GetAnexoString(UltimaMensagem.Anexo.TipoAnexo)),
                        UltimaMensagem.Anexo == null
                            ? UltimaMensagem.Texto
                            : FormatHelper.GetAnexoString(UltimaMensagem.Anexo.TipoAnexo));

                }

                return string.Empty;
            }
        }
        [Ignore]
        public string UltimaMensagemData
        {
            get
            {
                // Empty when there is no last message or it has no creation date.
                return UltimaMensagem?.DataCriacao == null
                    ? string.Empty
                    : FormatHelper.FormatarDataSimples(UltimaMensagem.DataCriacao.Value);
            }
        }
        [Ignore]
        public bool MostrarOnLine => Tipo == TipoConversa.Single;
        [Ignore]
        public string OnlineImage => !OnLine ? "circulo_cinza" : "circulo_verde" ;
        [Ignore]
        public string MensagensNaoLidas
        {
            get
            {
                // Plural template for 2 or more, singular text for exactly 1, empty for zero or
                // negative counts.
                if (this.TotalMensagensNaoLidas > 1)
                {
                    return string.Format(FormatHelper.GetString("MensagensNaoLidas"),
                        this.TotalMensagensNaoLidas);
                }

                return this.TotalMensagensNaoLidas == 1
                    ? FormatHelper.GetString("MensagemNaoLida")
                    : string.Empty;
            }
        }

        #endregion

    }
}
