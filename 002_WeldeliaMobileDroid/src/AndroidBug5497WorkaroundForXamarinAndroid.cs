using Android.App;
using Android.Graphics;
using Android.Views;

/// <summary>
/// Keeps the app's content above the soft keyboard when the window does not resize for it: after
/// each layout the content's height is set to the part of the screen left visible.
/// </summary>
public static class AndroidBug5497WorkaroundForXamarinAndroid
{
    public static void assistActivity(Activity activity, IWindowManager windowManager)
    {
        var conteudo = activity.FindViewById(Android.Resource.Id.Content);
        conteudo.ViewTreeObserver.GlobalLayout += (sender, args) =>
        {
            var visivel = new Rect();
            conteudo.GetWindowVisibleDisplayFrame(visivel);
            var altura = visivel.Bottom - visivel.Top;
            if (conteudo.LayoutParameters != null && conteudo.LayoutParameters.Height != altura)
            {
                conteudo.LayoutParameters.Height = altura;
                conteudo.RequestLayout();
            }
        };
    }
}
