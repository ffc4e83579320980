/*
 * Declares three calls setting landscape, portrait or automatic orientation.
 */
namespace Weldelia.Mobile.DependencyServices
{
    public interface IOrientation
    {
        void SetLandscape();
        void SetPortrait();
        void SetAuto();
    }
}
