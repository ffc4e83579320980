/*
 * Defines a two-string palette type and a fixed catalogue of sixteen palettes, each exposed as a
 * property that returns hex strings for Fundo and Texto. Listar reads every property through
 * reflection. The background and text filters and the distinct-value lists all start from Listar's
 * result, so a new palette property shows up in all of them with no other change.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Weldelia.Models
{
    /// <summary>
    /// A simple pair of colour strings with no validation; either one may be null or any text.
    /// </summary>
    public class WeldeliaColorPaleta
    {
        private string fundo;
        private string texto;

        public WeldeliaColorPaleta() { }

        public WeldeliaColorPaleta(string fundo, string texto)
        {
            this.Fundo = fundo;
            this.Texto = texto;
        }

        public string Fundo
        {
            get { return fundo; }
            set { fundo = value; }
        }

        public string Texto
        {
            get { return texto; }
            set { texto = value; }
        }
    }

    /// <summary>
    /// Fixed palette; every public property must return a WeldeliaColorPaleta, because Listar casts
    /// each one.
    /// </summary>
    public class WeldeliaColors
    {
        /// <summary>
        /// Each getter builds a new WeldeliaColorPaleta on every read, so a caller that changes the
        /// returned object does not alter the catalogue.
        /// </summary>
        public WeldeliaColorPaleta FundoAzulTextoBranco { get { return new WeldeliaColorPaleta("#0079bf", "#ffffff"); } }
        public WeldeliaColorPaleta FundoAzulTextoAzulClaro { get { return new WeldeliaColorPaleta("#0079bf", "#a7d7fd"); } }
        public WeldeliaColorPaleta FundoAzulTextoAmarelo { get { return new WeldeliaColorPaleta("#0079bf", "#ffff00"); } }
        public WeldeliaColorPaleta FundoLaranjaTextoBranco { get { return new WeldeliaColorPaleta("#d29034", "#ffffff"); } }
        public WeldeliaColorPaleta FundoLaranjaTextoAmarelo { get { return new WeldeliaColorPaleta("#d29034", "#ffff00"); } }
        public WeldeliaColorPaleta FundoVerdeEscuroTextoBranco { get { return new WeldeliaColorPaleta("#519839", "#ffffff"); } }
        public WeldeliaColorPaleta FundoVerdeEscuroTextoAmarelo { get { return new WeldeliaColorPaleta("#519839", "#ffff00"); } }
        public WeldeliaColorPaleta FundoVermelhoEscuroTextoBranco { get { return new WeldeliaColorPaleta("#b04632", "#ffffff"); } }
        public WeldeliaColorPaleta FundoLilasEscuroTextoBranco { get { return new WeldeliaColorPaleta("#89609e", "#ffffff"); } }
        public WeldeliaColorPaleta FundoRosaEscuroTextoBranco { get { return new WeldeliaColorPaleta("#cd5a91", "#ffffff"); } }
        public WeldeliaColorPaleta FundoVerdeClaroTextoBranco { get { return new WeldeliaColorPaleta("#4bbf6b", "#ffffff"); } }
        public WeldeliaColorPaleta FundoVerdeClaroTextoAmarelo { get { return new WeldeliaColorPaleta("#4bbf6b", "#ffff00"); } }
        public WeldeliaColorPaleta FundoAzulClaroTextoBranco { get { return new WeldeliaColorPaleta("#00aecc", "#ffffff"); } }
        public WeldeliaColorPaleta FundoAzulClaroTextoAmarelo { get { return new WeldeliaColorPaleta("#00aecc", "#ffff00"); } }
        public WeldeliaColorPaleta FundoCinzaTextoBranco { get { return new WeldeliaColorPaleta("#838c91", "#ffffff"); } }
        public WeldeliaColorPaleta FundoCinzaTextoPreto { get { return new WeldeliaColorPaleta("#838c91", "#000000"); } }

        public List<WeldeliaColorPaleta> Listar()
        {
            var list = new List<WeldeliaColorPaleta>();
            var type = typeof(WeldeliaColors);
            // Any new instance works here because the getters use no instance state. Activator
            // relies on the implicit public parameterless constructor.
            var instance = System.Activator.CreateInstance(type);

            // Reflection does not promise declaration order, so callers should not rely on the
            // order of the returned list.
            foreach (PropertyInfo info in type.GetRuntimeProperties().ToList())
            {
                list.Add((WeldeliaColorPaleta)info.GetValue(instance));
            }

            return list;
        }

        public List<WeldeliaColorPaleta> ListarPorFundo(string corFundo)
        {
            var list = new List<WeldeliaColorPaleta>();

            foreach (var o in Listar())
            {
                // ToLower on both sides makes the match case-insensitive, so "#0079BF" returns the
                // three palettes whose Fundo is "#0079bf". A null corFundo throws
                // NullReferenceException.
                if (o.Fundo.ToLower() == corFundo.ToLower() && !list.Contains(o))
                {
                    list.Add(o);
                }
            }

            return list;
        }

        public List<WeldeliaColorPaleta> ListarPorTexto(string corTexto)
        {
            var list = new List<WeldeliaColorPaleta>();

            foreach (var o in Listar())
            {
                // The same case-insensitive match, applied to Texto: "#FFFF00" returns five
                // palettes. A null corTexto throws NullReferenceException.
                if (o.Texto.ToLower() == corTexto.ToLower())
                {
                    list.Add(o);
                }
            }

            return list;
        }

        public List<string> ListarCorFundo()
        {
            var list = new List<string>();

            foreach (var o in Listar().Distinct())
            {
                // Strings compare by value, so this check removes duplicates. The sixteen palettes
                // yield nine lowercased backgrounds, kept in first-seen order.
                if (!list.Contains(o.Fundo.ToLower()))
                {
                    list.Add(o.Fundo.ToLower());
                }
            }

            return list;
        }

        public List<string> ListarCorTexto()
        {
            var list = new List<string>();

            foreach (var o in Listar().Distinct())
            {
                // The same de-duplication, applied to text colours, yields four lowercased values.
                if (!list.Contains(o.Texto.ToLower()))
                {
                    list.Add(o.Texto.ToLower());
                }
            }

            return list;
        }
    }
}
