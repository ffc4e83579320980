/*
 * Builds a loading footer: a running activity indicator beside a bold localized message, both
 * colored from FormatHelper.Style.Colors. The constructor resolves the text, puts the indicator
 * and label in a horizontal row, wraps that row in a vertically padded stack and adds it as this
 * layout's only child.
 */
using System.Text;

using Xamarin.Forms;

using Weldelia.Mobile.Helpers;

namespace Weldelia.Mobile.Views.Base
{
    public class WeldeliaFooterMaisResultados : StackLayout
    {
        /// <summary>
        /// tag is a resource key passed to FormatHelper.GetString. Only null selects
        /// "BuscandoInformacoes", so an empty string is looked up as given.
        /// </summary>
        public WeldeliaFooterMaisResultados(string tag = null)
        {
            this.BackgroundColor = Color.White;
            this.Spacing = 0;

            // IsRunning is set once and nothing in this class clears it, so the indicator spins
            // for as long as the footer is shown.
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
                Text = (tag == null ? FormatHelper.GetString("BuscandoInformacoes") : FormatHelper.GetString(tag)),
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

            // Both children of this row use an AndExpand option, so the row's spare width is split
            // between them. The indicator sits at the end of its share and the label block at the
            // start of its share, which keeps the pair together near the row's middle.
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

            // The outer stack adds 10 units above and below the row.
            StackLayout stack = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 10, 0, 10),
                Children = {
                    stackActivity,
                },
            };

            this.Children.Add(stack);
        }
    }
}
