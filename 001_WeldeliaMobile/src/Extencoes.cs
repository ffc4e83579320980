/*
 * String extension helpers: title casing, character reversal and parsing a dialled phone string
 * into a TelefoneModel. GetTelefone works on the reversed string, so the final eight digits of the
 * subscriber number come first. It then uses the digit just before them to choose landline (2–5)
 * or mobile (6–9) and reads the DDD from the digits beyond. When no DDD can be read, the ddd
 * argument is used.
 */
using System;
using System.Linq;
using Weldelia.Models.Base;
using Weldelia.Models;
using Weldelia.Mobile.Helpers;

namespace Weldelia.Mobile
{
    public static class Extencoes
    {
        /// <summary>
        /// Converte string para iniciais maiúsculas
        /// </summary>
        /// <param name="s">String</param>
        /// <returns></returns>
        public static string ToTitleCase(this string s)
        {
            // Splits on single spaces only, so double spaces leave empty words, which are skipped
            // and kept. Any casing of "de" is left exactly as written, so "JOAO DE SOUZA" becomes
            // "Joao DE Souza".
            if (s == null) return s;

            string[] words = s.Split(' ');

            for (int i = 0; i < words.Length; i++)
            {
                if (words[i].Length == 0) continue;
                if (words[i].ToLower() == "de") continue;

                char firstChar = char.ToUpper(words[i][0]);
                string rest = "";
                if (words[i].Length > 1)
                {
                    rest = words[i].Substring(1).ToLower();
                }
                words[i] = firstChar + rest;
            }
            return string.Join(" ", words);
        }
        /// <summary>
        /// Inverte texto
        /// </summary>
        /// <param name="text">Texto</param>
        /// <returns></returns>
        public static string Reverse(this string text)
        {
            if (text == null) return null;
            // Reverses UTF-16 code units one by one.
            char[] charArray = text.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }
        /// <summary>
        /// Códigos de operadras de telefone
        /// </summary>
        public static string[] CodigosOperadoras
        {
            get
            {
                // Builds a new array on every read. The codes are compared with the first three
                // characters of the phone string.
                return new string[] { "015", "021", "031", "041", "032", "023", "012", "043", "017", "025" };
            }
        }
        /// <summary>
        /// Método que converte a string do telefone no modelo
        /// </summary>
        /// <param name="telefone">String</param>
        /// <param name="ddd">String</param>
        /// <returns></returns>
        public static TelefoneModel GetTelefone(this string telefone, string ddd)
        {
            TelefoneModel fone = new TelefoneModel();
            // Returns null for fewer than eight characters. A non-digit at the classifying
            // position makes Convert throw, and the catch returns null.
            if (telefone.Length < 8) return null;
            try
            {
                var reverse = telefone.Reverse();//Inverte string 
                // Index 7 of the reversed string is the first digit of the eight-digit subscriber
                // number.
                ushort last = Convert.ToUInt16(reverse.Substring(7, 1));//Obtém primeiro dígito do número
                var codigo = telefone.Substring(0, 3);
                if (telefone.Length >= 13 && CodigosOperadoras.Contains(codigo)) //códigos de operadores
                {
                    // Removing the last three reversed characters drops the leading
                    // three-character carrier code from the original.
                    reverse = reverse.Substring(0, reverse.Length - 3);//Remove operadora 
                }
                if (last >= 2 && last <= 5)
                {
                    //Telefone fixo
                    fone.Tipo = TipoTelefone.Fixo;
                    // Landline example: "1132345678" reversed is "8765432311". The digit at index
                    // 7 is 3, the number is "32345678", and ten characters leave DDD "11".
                    fone.Telefone = reverse.Substring(0, 8).Reverse();
                    reverse = reverse.Substring(0, Math.Min(10, reverse.Length));
                    if (reverse.Length == 10)
                    {
                        fone.DDD = reverse.Substring(8, 2).Reverse();
                    }
                    else
                    {
                        fone.DDD = ddd;
                    }
                }
                else if (last >= 6 && last <= 9)
                {
                    //Telefone cel
                    fone.Tipo = TipoTelefone.Celular;
                    // Mobile numbers always get a leading 9. For "11987654321" the number becomes
                    // "987654321".
                    fone.Telefone = string.Format("9{0}", reverse.Substring(0, 8).Reverse());
                    // A leading "55" (it is at the end of the reversed string) is dropped. "000"
                    // padding ensures the string has at least 11 characters.
                    if (reverse.Length >= 12 && reverse.Substring(reverse.Length - 2, 2) == "55")
                    {
                        reverse = string.Format("{0}000", reverse.Substring(0, reverse.Length - 2));
                    }
                    else
                    {
                        reverse = string.Format("{0}000", reverse);
                    }
                    reverse = reverse.Substring(0, 11);
                    // A trailing padding zero means no real 11th digit, so the string is cut to 10
                    // and the DDD is read from indexes 8–9.
                    if (reverse.Substring(reverse.Length - 1, 1) == "0") reverse = reverse.Substring(0, 10);
                    var xDDD = reverse.Substring(reverse.Length - 2, 2);
                    // "00" means only padding beyond the number, and "90" means a nine-digit
                    // mobile with no DDD ("987654321" gives "1234567890"). In both cases the ddd
                    // argument is used.
                    if (xDDD != "00" && xDDD != "90")
                    {
                        fone.DDD = xDDD.Reverse();
                    }
                    else
                    {
                        fone.DDD = ddd;
                    }
                }
            }
            catch
            {
                return null;
            }
            return fone;
        }
    }
}
