/*
 * Declares clipboard access: one method reads text, one writes it.
 */
namespace Weldelia.Mobile.DependencyServices
{
    public interface IClipBoard
    {
        string GetTextFromClipBoard();
        void SetTextToClipBoard(string texto);
    }
}
