/*
 * Extends the shared attendance model with display-only values for the mobile screens: a localized
 * status label, a status color, the creation date in brackets and an unread-message counter. Every
 * added property is marked Ignore, so SQLite.Net leaves it out of the table mapping.
 */
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using Xamarin.Forms;
using Weldelia.Models;
using Weldelia.Models.Atendimento;
using Weldelia.Mobile.Helpers;

namespace Weldelia.Mobile.MobileModels
{
    public class AtendimentoMobileModel : AtendimentoModel
    {
        private long _mensagemNaoLidasTotal = 0;

        /// <summary>
        /// The label comes from FormatHelper by key; for example, status Closed looks up
        /// "Enum_Atendimento_Closed".
        /// </summary>
        [Ignore]
        public string AtendimentoStatus { get { return FormatHelper.GetString(string.Format("Enum_Atendimento_{0}", Status)); } }

        /// <summary>
        /// Canceled and any status without its own case share the default color.
        /// </summary>
        [Ignore]
        public Color CorStatus
        {
            get
            {
                switch (Status)
                {
                    case StatusAtendimento.Started:
                        return Color.FromHex("#999999");
                    case StatusAtendimento.InPause:
                        return Color.FromHex("#1B374F");
                    case StatusAtendimento.Closed:
                        return Color.FromHex("#228B22");
                    case StatusAtendimento.Refused:
                        return Color.FromHex("#9E1C1C");
                    case StatusAtendimento.Canceled:
                        return Color.FromHex("#000000");
                    default:
                        return Color.FromHex("#000000");
                }
            }
        }

        /// <summary>
        /// Yields a leading space, then the simple creation date in parentheses.
        /// </summary>
        [Ignore]
        public string DataAtendimentoFormatada { get { return $" ({FormatHelper.FormatarDataSimples(DataCriacao)})"; } }

        /// <summary>
        /// The setter goes through the base SetField; MensagemNaoLidasVisible is true only for
        /// counts above zero.
        /// </summary>
        [Ignore]
        public long MensagemNaoLidasTotal
        {
            get { return _mensagemNaoLidasTotal; }
            set { SetField(ref _mensagemNaoLidasTotal, value); }
        }

        [Ignore]
        public bool MensagemNaoLidasVisible { get { return MensagemNaoLidasTotal > 0; } }
    }
}
