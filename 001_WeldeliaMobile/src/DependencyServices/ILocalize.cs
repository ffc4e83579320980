/*
 * Declares one call that returns the current CultureInfo.
 */
using System.Globalization;

namespace Weldelia.Mobile.DependencyServices
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
    }   
}
