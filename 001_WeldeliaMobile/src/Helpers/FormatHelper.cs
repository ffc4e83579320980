using System;
using System.Globalization;
using Xamarin.Forms;
using Weldelia.Models;

namespace Weldelia.Mobile.Helpers
{
    /// <summary>
    /// Texts from the String resources, colours from the Style resources, and the date texts the
    /// screens show. Dates are stored in UTC and shown in the device's local time.
    /// </summary>
    public static class FormatHelper
    {
        public class StyleColors
        {
            public Color LinhaDivisoria => Style.GetColorTag("LinhaDivisoria");
            public Color LoadPersonalizado => Style.GetColorTag("Load_Personalizado");
            public Color MenuBackground => Style.GetColorTag("Menu_Background");
            public Color MenuTexto => Style.GetColorTag("Menu_Texto");
            public Color SessaoBackground => Style.GetColorTag("Sessao_Background");
            public Color SessaoTexto => Style.GetColorTag("Sessao_Texto");
            public Color StatusBarBackground => Style.GetColorTag("StatusBar_Background");
            public Color StatusBarTexto => Style.GetColorTag("StatusBar_Texto");
            public Color TabBarBackground => Style.GetColorTag("TabBar_Background");
            public Color TabBarIcone => Style.GetColorTag("TabBar_Icone");
            public Color TextoTitulo => Style.GetColorTag("Texto_Titulo");
        }

        public class StyleHelper
        {
            public StyleColors Colors { get; } = new StyleColors();

            /// <summary>The colour of a Style resource key, given as a hex string.</summary>
            public Color GetColorTag(string tag)
            {
                return Color.FromHex(Resources.Style.ResourceManager.GetString(tag));
            }
        }

        public static StyleHelper Style { get; } = new StyleHelper();

        private static CultureInfo Cultura => new CultureInfo(GetString("CultureInfo"));

        /// <summary>The resource text of the key, or the key itself when there is none.</summary>
        public static string GetString(string key)
        {
            return Resources.String.ResourceManager.GetString(key) ?? key;
        }

        public static string GetString(string key, params object[] args)
        {
            return string.Format(GetString(key), args);
        }

        public static string GetString(string key, CultureInfo culture, params object[] args)
        {
            var texto = Resources.String.ResourceManager.GetString(key, culture) ?? key;
            return args.Length == 0 ? texto : string.Format(texto, args);
        }

        /// <summary>A message that is a resource key (an error code, say) becomes its text.</summary>
        public static string TraduzirMensagem(this string mensagem)
        {
            return string.IsNullOrEmpty(mensagem) ? mensagem : Resources.String.ResourceManager.GetString(mensagem) ?? mensagem;
        }

        public static string GetAnexoString(TipoAnexo tipo)
        {
            switch (tipo)
            {
                case TipoAnexo.Imagem:
                    return GetString("EnviouUmaImagem");
                case TipoAnexo.Video:
                case TipoAnexo.YouTube:
                    return GetString("EnviouUmVideo");
                case TipoAnexo.Audio:
                    return GetString("EnviouUmAudio");
                default:
                    return GetString("EnviouUmDocumento");
            }
        }

        /// <summary>The name under which the platform finds a bundled image.</summary>
        public static string GetImageName(string nome)
        {
            return nome;
        }

        public static string DataHora_DataSimples => GetString("DataHora_DataSimples");

        public static DateTime GetLocalDate(DateTime data)
        {
            return data.Kind == DateTimeKind.Local ? data : DateTime.SpecifyKind(data, DateTimeKind.Utc).ToLocalTime();
        }

        public static DateTime GetUtcDate(DateTime data)
        {
            return data.Kind == DateTimeKind.Utc ? data : DateTime.SpecifyKind(data, DateTimeKind.Local).ToUniversalTime();
        }

        private static string Formatar(DateTime data, string key)
        {
            return GetLocalDate(data).ToString(GetString(key), Cultura);
        }

        /// <summary>How many days before today the local date is: 0 today, 1 yesterday.</summary>
        private static int DiasAtras(DateTime data)
        {
            return (DateTime.Today - GetLocalDate(data).Date).Days;
        }

        /// <summary>The time today, "Ontem" yesterday, else the short date.</summary>
        public static string FormatarDataSimples(DateTime data)
        {
            switch (DiasAtras(data))
            {
                case 0:
                    return FormatarHoraSimples(data);
                case 1:
                    return GetString("DataHora_Ontem");
                default:
                    return Formatar(data, "DataHora_DataSimples");
            }
        }

        public static string FormatarHoraSimples(DateTime data)
        {
            return Formatar(data, "DataHora_HoraMin");
        }

        /// <summary>"Hoje às", "Ontem às", else the date written out.</summary>
        public static string FormatarDataLonga(DateTime data)
        {
            switch (DiasAtras(data))
            {
                case 0:
                    return GetString("DataHora_HojeAs", FormatarHoraSimples(data));
                case 1:
                    return GetString("DataHora_OntemAs", FormatarHoraSimples(data));
                default:
                    return Formatar(data, "DataHora_DataExtenso");
            }
        }

        public static string FormatarDataLongaComHora(DateTime data)
        {
            return $"{Formatar(data, "DataHora_DataExtenso")} {FormatarHoraSimples(data)}";
        }

        /// <summary>"Hoje", "Ontem", else the week day and date: the day headers of a chat.</summary>
        public static string FormatarDataLongaSemHora(DateTime data)
        {
            switch (DiasAtras(data))
            {
                case 0:
                    return GetString("DataHora_Hoje");
                case 1:
                    return GetString("DataHora_Ontem");
                default:
                    return Formatar(data, "DataHora_DiaDataExtenso");
            }
        }

        /// <summary>When a user was last seen.</summary>
        public static string FormatarDataVisto(DateTime data)
        {
            switch (DiasAtras(data))
            {
                case 0:
                    return GetString("DataHora_VistoHojeAs", FormatarHoraSimples(data));
                case 1:
                    return GetString("DataHora_VistoOntemAs", FormatarHoraSimples(data));
                default:
                    return GetString("DataHora_VistoEm", Formatar(data, "DataHora_DataSimples"));
            }
        }
    }
}
