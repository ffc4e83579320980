/*
 * Builds the no-connection notice described in the class summary. A null or empty key falls back
 * to "SemInternet", and the result is resolved through FormatHelper.GetString. The icon and label
 * go into a horizontal row stacked over a divider, and that stack is added as the only child.
 * Unlike WeldeliaHeaderEmpty, it does not set its own layout options.
 */
using System.Text;

using Xamarin.Forms;

using Weldelia.Mobile.Helpers;

namespace Weldelia.Mobile.Views.Base
{
    /// <summary>
    /// Notice shown without a network connection: the "noConnect32" icon, a localized message and a
    /// bottom divider. The layout is the same as WeldeliaHeaderEmpty.
    /// </summary>
    public class WeldeliaSemInternetView : StackLayout
    {
        /// <summary>
        /// tagTexto is a resource key. Passing a different key reuses this layout with other
        /// wording but the same no-connection icon.
        /// </summary>
        public WeldeliaSemInternetView(string tagTexto = null)
        {
            this.BackgroundColor = Color.White;
            this.Spacing = 0;

            Image asyncReloadImage = new Image()
            {
                Source = "noConnect32",
                WidthRequest = 30,
                HeightRequest = 30,
                Aspect = Aspect.AspectFill,
                IsVisible = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
            };

            // Null and empty are treated alike here. The label reads tagTexto only when it is
            // built, so this check has to come first.
            if (string.IsNullOrEmpty(tagTexto))
            {
                tagTexto = "SemInternet";
            }
            Label labelSemInformacoes = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 13,
                FontAttributes = FontAttributes.None,
                TextColor = FormatHelper.Style.Colors.TextoTitulo,
                Text = FormatHelper.GetString(tagTexto),
            };

            StackLayout stackLabelSemInformacoes = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(5, 0, 0, 0),
                Children = {
                    labelSemInformacoes,
                },
            };

            // The row padding of 10 horizontal and 8 vertical matches WeldeliaHeaderEmpty, so the
            // two notices line up when swapped.
            StackLayout stackAsyncReloadImage = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 8, 10, 8),
                Children = {
                    asyncReloadImage,
                    stackLabelSemInformacoes
                },
            };

            // This stack uses FillAndExpand vertically, while WeldeliaHeaderEmpty uses
            // StartAndExpand. It can take extra height from its parent rather than staying at the
            // top.
            StackLayout stackAsyncReloadBottomBorder = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 5, 0, 0),
                Children = {
                    stackAsyncReloadImage,
                    new BoxView
                    {
                        HeightRequest = 1,
                        Color = FormatHelper.Style.Colors.LinhaDivisoria,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    },
                },
            };

            // This assembled stack is the only child added to this view.
            this.Children.Add(stackAsyncReloadBottomBorder);
        }
    }
}
