/*
 * Builds the app's side menu once, in the constructor: a fixed Home entry, then the company's
 * enabled modules looked up in the Modulos table, then fixed profile, photo, about and exit
 * entries. The entry list is kept as the ListView's ItemsSource, and AtualizarContadores and
 * SelectItem later walk that same list to set badges and the selected flag. The header photo and
 * name load asynchronously after construction and can be refreshed through CarregarFoto.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DLToolkit.PageFactory;
using Xamarin.Forms;
using Weldelia.Mobile.DependencyServices;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.Views.Base;
using Weldelia.Mobile.Views.ViewModels;
using Weldelia.Models;

namespace Weldelia.Mobile.Views.Pages
{
	/// <summary>
	/// The side menu of RootPage: home, the company's modules marked for the menu in their
	/// order, then the profile, the photo, the about page and logging out.
	/// </summary>
	public class MenuPage : ContentPage
	{
		/// <summary>
		/// For each module with a screen: its title key, its icon, the menu target and how its
		/// page is made (TabbedHome shows the same pages as tabs).
		/// </summary>
		internal static readonly Dictionary<ModuloSistema, Tuple<string, string, Type, Func<Page>>> Modulos = new Dictionary<ModuloSistema, Tuple<string, string, Type, Func<Page>>>
		{
			{ ModuloSistema.Conversa, Tuple.Create<string, string, Type, Func<Page>>("Conversas", "menu_conversa", typeof(ConversaUsuarioViewModel), () => (Page)App.PageFactory.GetPageAsNewInstance<ConversaUsuarioViewModel>()) },
			{ ModuloSistema.Grupo, Tuple.Create<string, string, Type, Func<Page>>("Grupos", "menu_grupo", typeof(ConversaGrupoViewModel), () => (Page)App.PageFactory.GetPageAsNewInstance<ConversaGrupoViewModel>()) },
			{ ModuloSistema.Atendimento, Tuple.Create<string, string, Type, Func<Page>>("Atendimento", "menu_atendimento", typeof(AtendimentoViewModel), () => (Page)App.PageFactory.GetPageAsNewInstance<AtendimentoViewModel>().SendActionToPageModel(v => v.Init())) },
			{ ModuloSistema.Publicacao, Tuple.Create<string, string, Type, Func<Page>>("Publicacoes", "menu_publicacao", typeof(PublicacaoViewModel), () => (Page)App.PageFactory.GetPageAsNewInstance<PublicacaoViewModel>()) },
			{ ModuloSistema.Evento, Tuple.Create<string, string, Type, Func<Page>>("Eventos", "menu_eventos", typeof(Eventos), () => new Eventos()) },
			{ ModuloSistema.Agenda, Tuple.Create<string, string, Type, Func<Page>>("Agenda", "menu_agenda", typeof(AgendaListViewModel), () => (Page)App.PageFactory.GetPageAsNewInstance<AgendaListViewModel>()) },
			{ ModuloSistema.Favorito, Tuple.Create<string, string, Type, Func<Page>>("Favoritos", "menu_favorito", typeof(Favoritos), () => new Favoritos()) },
			{ ModuloSistema.Bloqueio, Tuple.Create<string, string, Type, Func<Page>>("Bloqueados", "menu_bloqueados", typeof(Bloqueados), () => new Bloqueados()) }
		};

		/// <summary>
		/// Set only in the constructor; its ItemsSource must stay the List&lt;WeldeliaMenuItem&gt;
		/// built there, because AtualizarContadores and SelectItem cast it back to that type.
		/// </summary>
		public ListView Menu { get; private set; }

		public WeldeliaMenuItem ItemSelected { get; set; }

		private readonly Image _foto = new Image { HeightRequest = 80 };

		private readonly Label _nome = new Label();

		public MenuPage()
		{
			Title = FormatHelper.GetString("Menu");
			Icon = "menu";
			BackgroundColor = FormatHelper.Style.Colors.MenuBackground;

			var itens = new List<WeldeliaMenuItem> { Item("Home", "menu", typeof(TabbedHome)) };
			// The company is read synchronously through the task's Result; a null company, or one
			// with no modules, leaves only the fixed entries.
			var empresa = new EmpresaMobileService(App.UnitOfWork).Obter(false).Result;
			// Only modules flagged for the menu and not Apagado appear, sorted by OrdemMenu; for
			// example OrdemMenu 2 for Agenda and 1 for Conversa puts Conversa right after Home,
			// then Agenda.
			foreach (var modulo in (empresa?.Modulos ?? new List<Weldelia.Models.Modulo.ModuloEmpresaMobileModel>()).Where(m => m.Menu && !m.Apagado).OrderBy(m => m.OrdemMenu))
			{
				// Module ids missing from Modulos are skipped, and a later module mapping to a
				// target already listed is dropped, so the first one in menu order keeps the slot.
				if (Modulos.TryGetValue((ModuloSistema)modulo.ModuloId, out var destino) && !itens.Any(i => i.Target == destino.Item3))
					itens.Add(Item(destino.Item1, destino.Item2, destino.Item3));
			}
			itens.Add(Item("MeuPerfil", "user_perfil_white", typeof(MeuPerfil)));
			// The photo entry has no target and runs an action instead, which closes the drawer
			// and pushes the photo page; the cast requires the main page to be a MasterDetailPage
			// at that moment.
			var foto = Item("MinhaFoto", "camera_black", null);
			foto.TypeExec = TipoExeucaoWeldeliaMenuItem.Acao;
			foto.Acao = () =>
			{
				((MasterDetailPage)Application.Current.MainPage).IsPresented = false;
				App.PageFactory.GetPageAsNewInstance<AlterarFotoViewModel>().PushPage();
			};
			itens.Add(foto);
			itens.Add(Item("Sobre", "info", typeof(SobrePage)));
			itens.Add(Item("Sair", "arrow_left", typeof(Login)));

			Menu = new ListView
			{
				ItemsSource = itens,
				ItemTemplate = new DataTemplate(() =>
				{
					// ImageCell derives from TextCell, so the text properties bind through
					// TextCell; the unread count shows as the detail line, and a null Badge leaves
					// it empty.
					var cell = new ImageCell();
					cell.SetBinding(TextCell.TextProperty, "Title");
					cell.SetBinding(TextCell.DetailProperty, "Badge");
					cell.SetBinding(TextCell.TextColorProperty, "TextColor");
					cell.SetBinding(ImageCell.ImageSourceProperty, "IconSource");
					return cell;
				})
			};
			Content = new StackLayout { Children = { _foto, _nome, Menu } };

			// Must run after Menu is assigned, since SelectItem reads its ItemsSource; Home starts
			// selected.
			SelectItem(typeof(TabbedHome));
			// Not awaited, so the page appears before the profile arrives and the header stays
			// empty until then.
			CarregarFoto(true);
		}

		private static WeldeliaMenuItem Item(string titulo, string icone, Type destino)
		{
			return new WeldeliaMenuItem { Title = FormatHelper.GetString(titulo), IconSource = icone, Target = destino };
		}

		/// <summary>
		/// Shows the signed-in user's photo and name at the top of the menu.
		/// </summary>
		public async void CarregarFoto(bool sincronizar)
		{
			try
			{
				// The method is async void, so every failure has to be caught here; sincronizar is
				// passed straight to ObterPerfil.
				var perfil = await new UsuarioMobileService(App.UnitOfWork).ObterPerfil(sincronizar);
				_nome.Text = perfil?.Nome;
				// The placeholder goes in first, so a profile without a photo, or a download still
				// running, shows it.
				_foto.Source = "SemFoto_original";
				if (string.IsNullOrEmpty(perfil?.FotoMobile))
					return;

				var download = DependencyService.Get<IDownloadHelper>().GetDownload(perfil.FotoMobile, TipoRepositorio.Small);
				// A finished download is shown from its local file at once; otherwise the picture
				// appears when the download reports it is finished.
				if (download.Status == StatusDownload.Finalizado)
				{
					_foto.Source = ImageSource.FromFile(download.Uri.AbsolutePath);
					return;
				}
				((Progress<DownloadBytesProgress>)download.ProgressReporter).ProgressChanged += (s, a) =>
				{
					// Progress events may arrive off the main thread, hence the dispatch before
					// the image is touched.
					if (a.IsFinished)
						Device.BeginInvokeOnMainThread(() => _foto.Source = ImageSource.FromFile(download.Uri.AbsolutePath));
				};
				// A download already in progress is not restarted, though each call still attaches
				// its own handler to it.
				if (download.Status != StatusDownload.EmAndamento)
					download.IniciarDownload();
			}
			catch (Exception ex)
			{
				ErrorHelper.TratarErro(this, "CarregarFoto", ex, false);
			}
		}

		/// <summary>
		/// Shows the unread counts on the conversation, group and ticket entries.
		/// </summary>
		public void AtualizarContadores()
		{
			try
			{
				using (var servico = new MensagemMobileService(App.UnitOfWork))
				{
					foreach (var item in (List<WeldeliaMenuItem>)Menu.ItemsSource)
					{
						int? total = null;
						if (item.Target == typeof(ConversaUsuarioViewModel))
							total = servico.ObterConversasNaoLidas(TipoConversa.Individual);
						else if (item.Target == typeof(ConversaGrupoViewModel))
							total = servico.ObterConversasNaoLidas(TipoConversa.Grupo);
						else if (item.Target == typeof(AtendimentoViewModel))
							total = servico.ObterAtendimentoNaoLidos();
						// Entries other than the three counted ones keep a null total; a null or
						// zero total clears the badge because the lifted comparison is false, so 0
						// becomes null while 3 stays 3.
						item.Badge = total > 0 ? total : null;
					}
				}
			}
			catch (Exception ex)
			{
				ErrorHelper.TratarErro(this, "AtualizarContadores", ex, false);
			}
		}

		/// <summary>
		/// Marks the entry whose target is given as the selected one.
		/// </summary>
		public void SelectItem(Type target)
		{
			// Entries are matched by target type; a null target matches the photo entry, the only
			// one without a target.
			var item = ((List<WeldeliaMenuItem>)Menu.ItemsSource).FirstOrDefault(p => p.Target == target);
			// An unknown target leaves the current selection as it was.
			if (item == null)
				return;
			// The old entry is cleared before the new one is set, so at most one is marked;
			// reselecting the same entry clears and sets it again.
			ItemSelected?.SetSelected(false);
			ItemSelected = item;
			item.SetSelected(true);
		}
	}
}
