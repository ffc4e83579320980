/*
 * Implements IClipBoard with Android's ClipboardManager, fetched from Forms.Context on every call.
 * Reading returns the text of the first clip item. Writing replaces the primary clip with plain
 * text labelled by the package name and confirms with a short toast.
 */
using Android.Content;
using Android.Widget;

using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.DependencyServices;

using Xamarin.Forms;

namespace Weldelia.Mobile.Droid.Services
{
    public class
        ClipBoardService : IClipBoard
    {
        public string GetTextFromClipBoard()
        {
            ClipboardManager clipbd = (ClipboardManager)Forms.Context.GetSystemService(Context.ClipboardService);
            // Reads the first item only. With an empty clipboard, PrimaryClip is null and this
            // returns empty text.
            if (clipbd.PrimaryClip == null)
                return string.Empty;
            // ClipData.Item.Text is null when the first item holds only a URI or intent, so
            // callers can get null.
            var texto = clipbd.PrimaryClip.GetItemAt(0).Text;
            return texto;
            
        }

        public void SetTextToClipBoard(string texto)
        {
            try
            {
                ClipboardManager clipbd = (ClipboardManager)Forms.Context.GetSystemService(Context.ClipboardService);
                if (clipbd.HasPrimaryClip)
                {
                    // Frees the managed wrapper of the previous clip before the new one replaces
                    // it.
                    var oldData = clipbd.PrimaryClip;
                    oldData.Dispose();
                }

                clipbd.PrimaryClip = ClipData.NewPlainText(Forms.Context.PackageName, texto);
                Toast.MakeText(Forms.Context, FormatHelper.GetString("TextoCopiado"), ToastLength.Short).Show();
            }
            catch(System.Exception e)
            {
                ErrorHelper.TratarErro(this, "SetTextToClipBoard", e, false);
            }
        }
    }
}
