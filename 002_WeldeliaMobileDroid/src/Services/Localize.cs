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
            // Java locales use underscores, for example "pt_BR", while .NET expects "pt-BR". A
            // locale with no .NET culture throws CultureNotFoundException.
            return new CultureInfo(Locale.Default.ToString().Replace("_", "-"));
        }
        #endregion
    }
}
