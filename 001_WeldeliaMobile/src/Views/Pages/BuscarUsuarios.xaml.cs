using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.Views.Base;
using Weldelia.Mobile.Views.ViewContent;
using Weldelia.Mobile.Views.ViewModels;
using Weldelia.Models.Base;
using DLToolkit.PageFactory;

namespace Weldelia.Mobile.Views.Pages
{
    public class BuscarUsuarios : KeyboardResizingAwareContentPage
    {
        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private WeldeliaSearchBar TxtPesquisa;

		[System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private StackLayout PnlLista;

        protected WeldeliaTimer Timer { get; set; }
        protected WeldeliaHeaderLoad Load { get; set; }
        protected ListView List { get; set; }

        private bool buscandoMais;

        public BuscarUsuarios()
        {
            this.InitializeComponent();

            try
            {
                //Atualiza lista
                this.Timer = new WeldeliaTimer(TimeSpan.FromSeconds(2), this.ElapsedTime);

                //Limpa texto
                this.TxtPesquisa.OnCancel = new Command(() =>
                {
                    this.TxtPesquisa.Text = String.Empty;
                });

                //Play
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        Task.Delay(200);

                        //Adiciona header
                        this.Load = new WeldeliaHeaderLoad();
                        this.CriarListView();
                        this.List.Header = this.Load;

                        //Inicia busca
                        this.Timer.Start();
                        this.TxtPesquisa.Text = String.Empty;
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.TratarErro(this, "Load", ex, false);
                    }
                });
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "Load", ex, false);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        //Search
		async private void search_TextChange(object sender, TextChangedEventArgs e)
        {
            try
            {
                //Atualiza lista
                this.Timer.Stop();

                //Verifica
                if(this.List == null || this.List.Header == null || this.List.Header != this.Load)
				{
					this.CriarListView();

					//Adiciona header
					this.List.Header = this.Load;
				}
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "search_TextChange", ex, false);
            }
            finally
			{
				//Atualiza lista
				this.Timer.Start();
			}
        }

        private void SelectedItem(UsuarioMobileModel usuario)
        {
            try
            {
                //Verifica se nao esta vazio
                if (usuario.Id < 0)
                    return;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        using (MensagemMobileService servico = new MensagemMobileService(App.UnitOfWork))
                        {
                            //Cria conversa
                            ConversaMobileModel conversa = await servico.CriarConversa(usuario);

                            //Abre
                            App.PageFactory.GetPageAsNewInstance<ConversaPageViewModel>(true).PushModalPage(true).SendActionToPageModel<ConversaPageViewModel> (v => v.Init(conversa));
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.TratarErro(this, "SelectedItem", ex, false);
                    }
                });
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "ListItemSelected", ex, false);
            }
        }

        async private void ElapsedTime()
        {
            try
            {
                using (UsuarioMobileService servico = new UsuarioMobileService(App.UnitOfWork))
                {
                    //Config
                    ListConfigModel<UsuarioMobileModel> config = new ListConfigModel<UsuarioMobileModel>();

                    //Keyword
                    if(!String.IsNullOrEmpty(this.TxtPesquisa.Text))
                        config.Keyword = this.TxtPesquisa.Text.Trim();

                    //Controle
                    config.FirstRecord = 0;
                    config.RecordsPerPage = 21;

                    //Lista
                    List<UsuarioMobileModel> lista = await servico.ListarUsuarios(config);

                    //Play
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            //Verifica
                            if (!lista.Any())
                            {
                                //Adiciona header
                                this.CriarListView();
                                this.List.Header = new WeldeliaHeaderEmpty("SemResultadoPesquisa");
                                return;
                            }
                            else
                            {
                                //Adiciona resultados
                                this.CriarListView();

                                //Mostra footer mais resultados
                                if (lista.Count == 21)
                                {
                                    //Remove a ultimo
                                    lista.Remove(lista.Last());

                                    //Adiciona footer
                                    this.List.Footer = new WeldeliaFooterMaisResultados(null);
                                }

                                //Atualiza a lista
                                this.List.ItemsSource = new ObservableCollection<UsuarioMobileModel>(lista);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorHelper.TratarErro(this, "ElapsedTime", ex, false);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "ElapsedTime", ex, false);
            }
        }

        private void BuscarMais()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (this.buscandoMais)
                    return;
                this.buscandoMais = true;
                try
                {
                    await Task.Delay(1000);

                    using (UsuarioMobileService servico = new UsuarioMobileService(App.UnitOfWork))
                    {
                        var adapter = this.List.ItemsSource as ObservableCollection<UsuarioMobileModel>;

                        if (adapter == null)
                            return;

						//Config
                        ListConfigModel<UsuarioMobileModel> config = new ListConfigModel<UsuarioMobileModel>();

						//Keyword
                        if (!String.IsNullOrEmpty(this.TxtPesquisa.Text))
                            config.Keyword = this.TxtPesquisa.Text.Trim();

						//Controle
                        config.FirstRecord = adapter.Count;
						config.RecordsPerPage = 21;

						//Lista
						List<UsuarioMobileModel> lista = await servico.ListarUsuarios(config);
							
                        //Controle
						if (lista.Any())
						{
							if (lista.Count == 21)
							{
								lista.Remove(lista.Last());
							}
                            else
                            {
                                this.List.Footer = null;
                            }

							foreach (UsuarioMobileModel obj in lista)
							{
								adapter.Add(obj);
							}
						}
                        else
                        {
                            this.List.Footer = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorHelper.TratarErro(this, "ElapsedTime", ex, false);
                }
                finally
                {
                    this.buscandoMais = false;
                }
            });
        }

        private void CriarListView()
        {
            this.List = null;
            this.List = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsPullToRefreshEnabled = true,
                HasUnevenRows = false,
                RowHeight = 81,
                SeparatorVisibility = SeparatorVisibility.None
            };

            //Adiciona
            this.PnlLista.Children.Clear();
            this.PnlLista.Children.Add(this.List);

            this.List.RefreshCommand = new Command(() => Atualizar());

            //Configura
            this.List.ItemTemplate = new DataTemplate(typeof(UsuarioCell));
            this.List.ItemSelected += (object sender, SelectedItemChangedEventArgs args) =>
            {
                //Cast
                var obj = args.SelectedItem as UsuarioMobileModel;

                //Executa
                if (obj != null)
                    this.SelectedItem(obj);

                //Desmarca
                this.List.SelectedItem = null;
            };
            this.List.ItemAppearing += (object sender, ItemVisibilityEventArgs e) =>
			{
                var adapter = this.List.ItemsSource as ObservableCollection<UsuarioMobileModel>;
				if (e.Item != null && e.Item == adapter[adapter.Count() - 1])
				{
					this.BuscarMais();
				}
			};
        }

        private void Atualizar()
        {
            this.ElapsedTime();
            if (this.List != null) {
                this.List.IsRefreshing = false;
            }
        }

        [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
        private void InitializeComponent()
        {
            this.LoadFromXaml(typeof(BuscarUsuarios));
            this.TxtPesquisa = this.FindByName<WeldeliaSearchBar>("TxtPesquisa");
            this.PnlLista = this.FindByName<StackLayout>("PnlLista");
        }
    }
}
