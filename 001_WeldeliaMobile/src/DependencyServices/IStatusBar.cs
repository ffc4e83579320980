/*
 * Declares two calls that hide or show the status bar.
 */
namespace Weldelia.Mobile.DependencyServices
{   
    public interface IStatusBar
    {
        void HideStatusBar();
        void ShowStatusBar();
    }
}
