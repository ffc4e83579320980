/*
 * Lists the users who reacted to one publication, loading them page by page. PopularTela shows the
 * like and dislike panels with their totals, then loads the first page. When a page comes back
 * full, a footer marks that more exist, and the ItemAppearing handler calls BuscarMais once the
 * last row appears while that footer is set. BuscarMais appends the next page and removes the
 * footer when the results run out, while the Buscando flag keeps fetches from overlapping. An
 * empty first page gets a header explaining why: no internet, no server, or no records.
 */
using Microsoft.AspNet.SignalR.Client;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.Resources;
using Weldelia.Mobile.Views.Base;
using Weldelia.Mobile.Views.ViewContent;
using Weldelia.Models.Configuracao;
using Weldelia.Models.Publicacao;

namespace Weldelia.Mobile.Views.Pages
{
    public partial class PublicacaoGosteiViewPage : ContentPage
    {
        //VARIAVEIS
        protected WeldeliaHeaderLoad Load { get; set; }
        /// <summary>
        /// True from the start of BuscarMais until its queued work ends, including early returns,
        /// so repeated appearances of the last row do not start a second fetch.
        /// </summary>
        private bool Buscando { get; set; }

        //Metodos de Inicio

        public PublicacaoGosteiViewPage()
        {
            InitializeComponent();
            try
            {
                List.Header = new WeldeliaHeaderLoad();

                List.ItemAppearing += (sender, e) =>
                {
                    var dataSource = List.ItemsSource as ObservableCollection<PublicacaoUsuarioModel>;

                    // The footer signals that more records may exist; once it is null, reaching
                    // the last row loads nothing more.
                    if (e.Item != null && e.Item == dataSource[dataSource.Count() - 1] && List.Footer != null)
                    {
                        BuscarMais();
                    }
                };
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
                    var totais = await servico.Obter(id);

                    // Each panel is shown only when the publication allows that reaction, and the
                    // totals come from the publication itself, not from counting the list.
                    PnlGostei.IsVisible = totais.PermiteGostar;
                    LblTotalGostei.Text = totais.TotalGostei.ToString();

                    PnlNaoGostei.IsVisible = totais.PermiteNaoGostar;
                    LblTotalNaoGostei.Text = totais.TotalNaoGostei.ToString();

                    // This asks for one more than the 20 rows shown per page, and the extra record
                    // only proves that a further page exists. Example: 21 returned means 20 are
                    // kept and the footer is added; 12 returned means all 12 are kept with no
                    // footer.
                    var quantidade = 21;
                    var registros = await servico.ListarGostei(totais.Id, 0, quantidade);

                    if (registros.Count == quantidade)
                    {
                        registros.Remove(registros.Last());
                        List.Footer = new WeldeliaFooterMaisResultados();
                    }
                    
                    List.ItemTemplate = new DataTemplate(typeof(PublicacaoGosteiCell));
                    List.ItemsSource = new ObservableCollection<PublicacaoUsuarioModel>(registros);

                    // For an empty result, the connection status picks the empty header, checking
                    // internet before server, so a lost connection is not reported as having no
                    // records.
                    if (registros.Count == 0)
                    {
                        var conexao = await App.UnitOfWork.GetConexaoStatus();

                        if (!conexao.Internet)
                        {
                            List.Header = new WeldeliaHeaderEmpty("SemInternet");
                            return;
                        }

                        if (!conexao.Servidor)
                        {
                            List.Header = new WeldeliaHeaderEmpty("SemServidor");
                            return;
                        }

                        List.Header = new WeldeliaHeaderEmpty("SemComentarios");
                        return;
                    }

                    List.Header = null;
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "PopularTela", ex, false);
            }
        }

        private void BuscarMais()
        {
            if (Buscando)
            {
                return;
            }
            // The flag is set before dispatching, so events that arrive while the work waits for
            // the main thread are turned away by the check above.
            Buscando = true;
            Device.BeginInvokeOnMainThread(async () =>{

                try
                {
                    // Each further page waits two seconds before the request, and Buscando stays
                    // true throughout, so no other fetch can begin during the wait.
                    await Task.Delay(2000);

                    using(var servico = new PublicacaoMobileService(App.UnitOfWork))
                    {
                        var dataSource = List.ItemsSource as ObservableCollection<PublicacaoUsuarioModel>;
                        if (dataSource == null)
                        {
                            return;
                        }

                        var info = BindingContext as PageItem;
                        if (info == null)
                        {
                            return;
                        }

                        var quantidade = 21;
                        // The offset is the number of rows already listed, and the code comes from
                        // the binding context rather than the loaded publication's Id. Example:
                        // with 20 rows shown, the next request starts at 20.
                        var registros = await servico.ListarGostei(Convert.ToInt64(info.Codigo), dataSource.Count, quantidade);

                        // With no more records, removing the footer stops further fetches from
                        // ItemAppearing.
                        if (!registros.Any())
                        {
                            List.Footer = null;
                            return;
                        }

                        // The first page's rule applies again: a full 21 means another page
                        // exists, so the extra record is dropped and the footer stays; a short
                        // page is the last one, so the footer goes. Example: with 20 shown, a call
                        // returning 7 adds all 7, and loading stops at 27.
                        if (registros.Count == quantidade)
                        {
                            registros.Remove(registros.Last());
                        }
                        else
                        {
                            List.Footer = null;
                        }

                        foreach (var registro in registros)
                        {
                            dataSource.Add(registro);
                        }

                    }
                }
                catch (Exception ex)
                {
                    ErrorHelper.TratarErro(this, "BuscarMais", ex, false);
                }
                finally
                {
                    // This runs on every exit from the try, including the early returns, so the
                    // page can fetch again afterwards.
                    Buscando = false;
                }
            });
        }
    }
}
