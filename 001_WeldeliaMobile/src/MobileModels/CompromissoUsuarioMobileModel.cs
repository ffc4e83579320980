/*
 * Adds display values for one invitee's confirmation: a background color chosen by status and a
 * localized status label looked up by key.
 */
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using Xamarin.Forms;
using Weldelia.Models;
using Weldelia.Models.Agenda;
using Weldelia.Mobile.Helpers;

namespace Weldelia.Mobile.MobileModels
{
    public class CompromissoUsuarioMobileModel : CompromissoUsuarioModel
    {
        [Ignore]
        public Color CorFundo
        {
            get
            {
                switch (this.Status)
                {
                    case StatusConfirmacaoCompromisso.NaoConfirmado:
                        return Color.FromHex("#CCCCCC");
                    case StatusConfirmacaoCompromisso.Confirmado:
                        return Color.Green;
                    // Recusado and any unlisted status both fall through to red.
                    case StatusConfirmacaoCompromisso.Recusado:
                    default:
                        return Color.Red;
                }
            }
        }

        /// <summary>
        /// For example, status Confirmado looks up "CompromissoStatus_Confirmado".
        /// </summary>
        [Ignore]
        public string StatusFormatado { get { return FormatHelper.GetString($"CompromissoStatus_{this.Status.ToString()}"); } }
    }
}
