/*
 * Shows the comments of one publication in a list. The binding context supplies the publication
 * code, and the page loads the publication and its comments through the mobile service. It then
 * fills the list and scrolls to the last entry. A loading header is shown until the comments
 * arrive, and failures are passed to ErrorHelper instead of being thrown.
 */
using Microsoft.AspNet.SignalR.Client;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Weldelia.Models.Publicacao;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.Resources;
using Weldelia.Mobile.Views.Base;
using Weldelia.Mobile.Views.ViewContent;
using Weldelia.Models.Publicacao;

namespace Weldelia.Mobile.Views.Pages
{
    public partial class PublicacaoComentarioViewPage : ContentPage
    {
        //Metodos de Inicio

        public PublicacaoComentarioViewPage()
        {
            InitializeComponent();
            try
            {
                // This loading header stays until PopularTela fills the list and clears it.
                List.Header = new WeldeliaHeaderLoad();
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Load", ex, true);
            }
        }

        //Metodos Sobrescritos
        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();

                var info = BindingContext as PageItem;

                if (info != null)
                {
                    // PopularTela is async void, so this call returns before loading finishes, and
                    // errors raised while loading are handled inside PopularTela rather than by
                    // this catch.
                    PopularTela(Convert.ToInt64(info.Codigo));
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "OnBindingContextChanged", ex, false);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        //Metodos de Eventos e Gatilhos
        private void VoltarClicked(object sender, EventArgs e)
        {
            OnBackButtonPressed();
        }

        //Metodos Internos

        private async void PopularTela(long id)
        {
            try
            {
                using (var servico = new PublicacaoMobileService(App.UnitOfWork))
                {
                    var model = await servico.Obter(id);
                    // Comments are requested by the Id of the loaded publication in a single call
                    // with 0 and 100; no later page is fetched here.
                    var comentarios = await servico.ListarComentarios(model.Id, 0, 100);

                    List.ItemTemplate = new DataTemplate(typeof(PublicacaoComentarioCell));
                    List.ItemsSource = new ObservableCollection<PublicacaoComentarioModel>(comentarios);

                    // The header is cleared even when no comments came back, so an empty list
                    // shows no message.
                    List.Header = null;

                    // LastOrDefault yields null for an empty list; otherwise the scroll targets
                    // the last comment so the view opens at the bottom.
                    var comentarioFinal = List.ItemsSource.Cast<PublicacaoComentarioModel>().LastOrDefault();
                    List.ScrollTo(comentarioFinal, ScrollToPosition.End, true);
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "PopularTela", ex, false);
            }
        }
    }
}
