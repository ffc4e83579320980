/*
 * Builds a loading header: a running activity indicator beside the bold "BuscandoInformacoes" text
 * in a horizontal row, with a one-unit divider beneath. It takes no parameters, so its message
 * cannot be changed. Apart from the fixed text and the divider, the row is built the same way as
 * in WeldeliaFooterMaisResultados. The constructor adds the assembled stack as its only child.
 */
using System.Text;

using Xamarin.Forms;

using Weldelia.Mobile.Helpers;

namespace Weldelia.Mobile.Views.Base
{
    public class WeldeliaHeaderLoad : StackLayout
    {
        public WeldeliaHeaderLoad()
        {
            this.BackgroundColor = Color.White;
            this.Spacing = 0;

            // The indicator starts running at construction and nothing here stops it. To hide it,
            // remove or hide the whole header.
            ActivityIndicator ativiActivityIndicator = new ActivityIndicator
            {
                IsRunning = true,
                IsVisible = true,
                HeightRequest = 35,
                WidthRequest = 35,
                Color = FormatHelper.Style.Colors.LoadPersonalizado,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
            };

            Label labelBuscando = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                TextColor = FormatHelper.Style.Colors.TextoTitulo,
                Text = FormatHelper.GetString("BuscandoInformacoes"),
            };

            StackLayout stackLabelBuscando = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(5, 0, 0, 0),
                Children = {
                    labelBuscando,
                },
            };

            // Both children expand, so spare width is shared. The indicator aligns to the end of
            // its share and the label block to the start of its share, keeping them adjacent near
            // the center.
            StackLayout stackActivity = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(20, 8, 20, 8),
                Children = {
                    ativiActivityIndicator,
                    stackLabelBuscando
                },
            };

            // StartAndExpand puts this block at the top of any extra height. The BoxView under the
            // row is the one-unit divider, colored with LinhaDivisoria.
            StackLayout stackActivityBottomBorder = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 5, 0, 0),
                Children = {
                    stackActivity,
                    new BoxView
                    {
                        HeightRequest = 1,
                        Color = FormatHelper.Style.Colors.LinhaDivisoria,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    },
                },
            };

            this.Children.Add(stackActivityBottomBorder);
        }
    }
}
