/*
 * Builds an empty-state header: an "info" icon and a localized message in a padded row, with a
 * one-unit divider line beneath. The view stretches across its parent's width but keeps its
 * natural height at the top. The constructor picks the message key, nests the icon and label in a
 * horizontal row, stacks that row over the divider, and adds the result as its only child.
 */
using System.Text;

using Xamarin.Forms;

using Weldelia.Mobile.Helpers;

namespace Weldelia.Mobile.Views.Base
{
    public class WeldeliaHeaderEmpty : StackLayout
    {
        /// <summary>
        /// tagTexto is a resource key for FormatHelper.GetString. Null and empty both fall back to
        /// "SemInformacoes".
        /// </summary>
        public WeldeliaHeaderEmpty(string tagTexto = null)
        {
            this.BackgroundColor = Color.White;
            this.Spacing = 0;
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            // Start keeps the header at its measured height at the top, instead of stretching down
            // into the space below.
            this.VerticalOptions = LayoutOptions.Start;

            // The image source is a bundled resource name. AspectFill crops a non-square image to
            // fill the 30 by 30 box.
            Image asyncReloadImage = new Image()
            {
                Source = "info",
                WidthRequest = 30,
                HeightRequest = 30,
                Aspect = Aspect.AspectFill,
                IsVisible = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
            };

            // This fallback must come before the label is built, because the label reads tagTexto
            // once when it is created.
            if (string.IsNullOrEmpty(tagTexto))
            {
                tagTexto = "SemInformacoes";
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

            // The row is padded 10 units horizontally, half the 20 used by the loading header and
            // footer, so the icon sits closer to the edge.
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

            // The BoxView is one unit tall and fills the width, drawing the divider under the row.
            // The 5-unit top padding separates the row from the content above.
            StackLayout stackAsyncReloadBottomBorder = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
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

            this.Children.Add(stackAsyncReloadBottomBorder);
        }
    }
}
