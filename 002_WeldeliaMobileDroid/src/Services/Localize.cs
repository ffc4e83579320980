using System.Globalization;
using Java.Util;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Droid.Services;

[assembly: Xamarin.Forms.Dependency(typeof(Localize))]
namespace Weldelia.Mobile.Droid.Services
{
    /// <summary>
    /// Localize.
    /// </summary>
    public class Localize : ILocalize
    {        
        #region ILocalize

        /// <summary>
        /// Retorna informações da localização do Android
        /// </summary>
        public CultureInfo GetCurrentCultureInfo()
        {
            // The BCP-47 language tag, for example "pt-BR" or "zh-Hant-TW", is the form .NET
            // expects. A locale with no .NET culture throws CultureNotFoundException.
            return new CultureInfo(Locale.Default.ToLanguageTag());
        }
        #endregion
    }
}
