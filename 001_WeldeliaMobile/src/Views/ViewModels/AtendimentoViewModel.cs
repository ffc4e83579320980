/*
 * Drives a screen that lists service requests: it loads them from AtendimentoMobileService into
 * Items and shows an empty-state or loading view in Header. Its commands refresh the list, open a
 * conversation page, add a request and cancel one. The constructor registers the instance as an
 * observer of AtendimentoMobileService and MensagemMobileService, and VoltarCommandCall removes it
 * again, so pushes in between arrive through the Update methods. Request updates replace or append
 * by Id and keep the list newest first by DataCriacao. Message updates that carry an AtendimentoId
 * trigger a full resync. Notifications do nothing until Init has filled Items, because they return
 * while it is null.
 */
using Acr.UserDialogs;
using DLToolkit.PageFactory;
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
using Weldelia.Mobile.MobileServices.Interfaces;
using Weldelia.Mobile.Views.Base;
using Weldelia.Models;

namespace Weldelia.Mobile.Views.ViewModels
{
	public class AtendimentoViewModel : BasePageModel, IAtendimentoObserver, IMensagemObserver
	{
		#region ' Properties '

		protected TipoConversa TipoConversa
		{
			get { return this.GetField<TipoConversa>(); }
			set { this.SetField(value); }
		}

		public string Icone
		{
			get { return this.GetField<string>(); }
			set { this.SetField(value); }
		}

		public string Titulo
		{
			get { return this.GetField<string>(); }
			set { this.SetField(value); }
		}

		public bool Atualizando
		{
			get { return this.GetField<bool>(); }
			set { this.SetField(value); }
		}

		public View Header
		{
			get { return this.GetField<View>(); }
			set { this.SetField(value); }
		}

		public ObservableCollection<AtendimentoMobileModel> Items
		{
			get { return this.GetField<ObservableCollection<AtendimentoMobileModel>>(); }
			set { this.SetField(value); }
		}

		#endregion

		#region ' Commands '

		public System.Windows.Input.ICommand VoltarCommand
		{
			get { return this.GetField<System.Windows.Input.ICommand>(); }
			set { this.SetField(value); }
		}

		public System.Windows.Input.ICommand AtualizarCommand
		{
			get { return this.GetField<System.Windows.Input.ICommand>(); }
			set { this.SetField(value); }
		}

		public System.Windows.Input.ICommand AbrirCommand
		{
			get { return this.GetField<System.Windows.Input.ICommand>(); }
			set { this.SetField(value); }
		}

		public System.Windows.Input.ICommand AdicionarCommand
		{
			get { return this.GetField<System.Windows.Input.ICommand>(); }
			set { this.SetField(value); }
		}

		public System.Windows.Input.ICommand CancelarCommand
		{
			get { return this.GetField<System.Windows.Input.ICommand>(); }
			set { this.SetField(value); }
		}

		#endregion

		#region ' Create '

		public AtendimentoViewModel()
		{
			try
			{
				this.Titulo = FormatHelper.GetString("HistoricoAtendimento");
				this.Icone = "menu_atendimento";

				this.TipoConversa = TipoConversa.Usuario;

				// The loading view shows until ConfiguraHeader sets Header to null when items
				// exist, or to an empty-state view when there are none.
				this.Header = new WeldeliaHeaderLoad();

				this.VoltarCommand = new PageFactoryCommand(this.VoltarCommandCall);
				this.AtualizarCommand = new PageFactoryCommand(this.AtualizarCommandCall);
				this.AbrirCommand = new PageFactoryCommand<AtendimentoMobileModel>(this.AbrirCommandCall);
				this.AdicionarCommand = new PageFactoryCommand(this.AdicionarCommandCall);
				this.CancelarCommand = new PageFactoryCommand<AtendimentoMobileModel>(this.CancelarCommandCall);
				// From here until VoltarCommandCall runs, both services can call the Update
				// methods on this instance.
				AtendimentoMobileService.RegistrarObservador(this);
				MensagemMobileService.RegistrarObservador(this);
			}
			catch (Exception ex)
			{
				ErrorHelper.TratarErro(this, "Load", ex);
			}
		}

		#endregion

		#region ' Commands Call '

		private async void VoltarCommandCall()
		{
			try
			{
				AtendimentoMobileService.RemoverObservador(this);
				MensagemMobileService.RemoverObservador(this);
			}
			catch (Exception ex)
			{
				ErrorHelper.TratarErro(this, "VoltarCommandCall", ex);
			}
		}

		private async void AtualizarCommandCall()
		{
			try
			{
				// Atualizando is raised only on Android but cleared on every platform in finally.
				// The message handlers read it to skip starting another sync while one is running.
				Device.OnPlatform(Android: () =>
				{
					this.Atualizando = true;
				});

				using (var servico = new AtendimentoMobileService(App.UnitOfWork))
				{
					// The list is read only after the sync completes, so Items reflects the synced
					// data.
					await servico.Sincronizar();
					this.Items = new ObservableCollection<AtendimentoMobileModel>(servico.Listar());
					this.ConfiguraHeader();
				}

				this.ConfiguraHeader();
			}
			catch (Exception ex)
			{
				ErrorHelper.TratarErro(this, "AtualizarCommandCall", ex);
			}
			finally
			{
				this.Atualizando = false;
			}
		}

		private async void AbrirCommandCall(AtendimentoMobileModel item)
		{
			try
			{
				using (var servico = new MensagemMobileService(App.UnitOfWork))
				{
					var atd = await servico.ObterAtendimento();

					// Nothing opens when ObterAtendimento returns null. The tapped item only
					// supplies its Id to the conversation page.
					if (atd != null)
						this.PageFactory.GetPageAsNewInstance<ConversaPageViewModel>(false)
							.SendActionToPageModel(v =>
							{
								v.Init(atd, item.Id);
							})
							.PushModalPage(true);
				}
			}
			catch (Exception ex)
			{
				ErrorHelper.TratarErro(this, "AbrirCommandCall", ex);
			}
		}

		private async void AdicionarCommandCall()
		{
			try
			{
				// The page comes from the cache, so Init is sent on every push to reset its state.
				this.PageFactory.GetPageFromCache<NovoAtendimentoViewModel>(true)
					.SendActionToPageModel(v =>
					{
						v.Init();
					})
					.PushPage(true);
			}
			catch (Exception ex)
			{
				ErrorHelper.TratarErro(this, "AdicionarCommandCall", ex);
			}
		}

		private async void CancelarCommandCall(AtendimentoMobileModel item)
		{
			try
			{
				// Cancelar runs only if the user confirms. The success message shows for 2000 ms,
				// and only when Cancelar did not throw.
				var confirm = await UserDialogs.Instance.ConfirmAsync(FormatHelper.GetString("Confirmar_CancelarAtendimento"), FormatHelper.GetString("Atencao"), FormatHelper.GetString("Sim"), FormatHelper.GetString("Nao"));

				if (confirm)
				{
					using (var servico = new AtendimentoMobileService(App.UnitOfWork))
					{
						await servico.Cancelar(item.Id);
					}

                    UserDialogs.Instance.ShowSuccess(FormatHelper.GetString("Sucesso_CancelarAtendimento"), 2000);
				}
			}
			catch (Exception ex)
			{
				ErrorHelper.TratarErro(this, "CancelarCommandCall", ex);
			}
		}

		#endregion

		#region ' Methods '

		public async void Init()
		{
			try
			{
				await Task.Delay(250);

				// Items stays null until this completes, so the Update methods ignore
				// notifications that arrive before then.
				using (var servico = new AtendimentoMobileService(App.UnitOfWork))
				{
					this.Items = new ObservableCollection<AtendimentoMobileModel>(servico.Listar());
					this.ConfiguraHeader();
				}
			}
			catch (Exception ex)
			{
				ErrorHelper.TratarErro(this, "Init", ex);
			}
		}

		private void ConfiguraHeader()
		{
			try
			{
				// With items and a header present, the header is removed. With no items, the
				// empty-state view replaces any header, including the loading view. With items and
				// no header, nothing changes.
				if (this.Header != null && this.Items.Any())
					this.Header = null;
				else if (!this.Items.Any())
					this.Header = new WeldeliaHeaderEmpty("SemAtedimento");
			}
			catch (Exception ex)
			{
				ErrorHelper.TratarErro(this, "ConfiguraHeader", ex);
			}
		}

		private void AtualizarItem(AtendimentoMobileModel item, bool sort = true)
		{
			try
			{
				// Items are matched by Id. For example, with [A(Id 1), B(Id 2)], an incoming item
				// with Id 2 replaces index 1, while Id 3 is appended. The list is then re-sorted
				// by DataCriacao, newest first.
				var itemCache = this.Items.FirstOrDefault(p => p.Id == item.Id);

				var i = this.Items.IndexOf(itemCache);

				if (i >= 0)
					this.Items[i] = item;
				else
					this.Items.Add(item);

				//ordena de qualquer jeito no android pois ele perde a ordem da lista ao add item
				if (sort)
					this.Items.Sort(this.Items.OrderByDescending(p => p.DataCriacao).ToList());
			}
			catch (Exception ex)
			{
				ErrorHelper.TratarErro(this, "AtualizarItem", ex);
			}
		}
		#endregion

		#region ' Notify '

		public void UpdateItem(AtendimentoMobileModel item)
		{
			try
			{
				if (this.Items == null)
					return;

				// On iOS, turning off animations is queued on the main thread before the list is
				// changed.
				Device.OnPlatform(iOS: () =>
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						try
						{
							App.WeldeliaService.EnabledAnimationIOS(false);
						}
						catch (Exception ex)
						{
							ErrorHelper.TratarErro(this, "UpdateItem", ex);
						}
					});
				});

				this.AtualizarItem(item);
			}
			catch (Exception ex)
			{
				ErrorHelper.TratarErro(this, "UpdateItem", ex);
			}
		}

		public void UpdateList(IList<AtendimentoMobileModel> lista)
		{
			if (this.Items == null)
				return;

			Device.OnPlatform(iOS: () =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					try
					{
						App.WeldeliaService.EnabledAnimationIOS(false);
					}
					catch (Exception ex)
					{
						ErrorHelper.TratarErro(this, "UpdateList", ex);
					}
				});
			});

			// Each item is merged with sort set to false, and the list is sorted once afterwards,
			// so a batch of n items costs one sort instead of n.
			foreach (var item in lista)
				this.AtualizarItem(item, false);

			this.Items.Sort(this.Items.OrderByDescending(p => p.DataCriacao).ToList());
		}

		// conversa
		public void UpdateItem(ConversaMobileModel item)
		{
		}

		// mensagem
		public void UpdateItem(MensagemMobileModel item)
		{
			// A message linked to a request (AtendimentoId greater than 0) starts a full resync
			// instead of updating a single row. When AtendimentoId is null the lifted comparison
			// is false, so nothing happens.
			if (this.Atualizando)
				return;

			if (item.AtendimentoId > 0)
				this.AtualizarCommandCall();
		}

		// conversa
		public void UpdateList(IList<ConversaMobileModel> lista)
		{
		}

		// mensagem
		public void UpdateList(IList<MensagemMobileModel> lista)
		{
			if (this.Atualizando)
				return;

			// One matching message is enough to start a single resync for the whole batch. An
			// empty list starts none.
			if (lista.Any(p => p.AtendimentoId.HasValue && p.AtendimentoId.Value > 0))
				this.AtualizarCommandCall();
		}
		#endregion
	}
}
