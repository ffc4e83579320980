/*
 * Builds a sign-up page with fixed inputs for name, nickname, e-mail, password and phone, plus
 * extra fields that come from configuration and are built as grouped controls at runtime. Init
 * loads the company settings, then PopularCamposAdicionais fetches the field definitions and list
 * sources, and GetTemplateGroup with GetGroupStackLayout creates one frame per group, recording
 * each control in CamposObjetos under its field id. When the sign-up button is tapped,
 * ValidaCamposObrigatorios checks the inputs, then cadastrar_Clicked reads the values back from
 * those controls, sends them through UsuarioMobileService and, on success, makes RootPage the main
 * page. Picker choices are tracked apart in CamposIndex by cboCampoAdicional_Changed.
 */
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.MobileServices.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Acr.UserDialogs;
using Xamarin.Forms;
using Plugin.DeviceInfo;
using Weldelia.Models;
using Weldelia.Models.CadastroAdicional;
using Weldelia.Models.CampoAdicional;
using Weldelia.Models.Empresa;
using Weldelia.Models.Usuario;

namespace Weldelia.Mobile.Views.Pages
{
	public partial class Cadastro : ContentPage
	{
		/// <summary>
		/// Extra field definitions; every control built in GetGroupStackLayout and every value read
		/// in cadastrar_Clicked is driven by this list.
		/// </summary>
		public List<CampoAdicionalModel> Campos { get; set; }
		/// <summary>
		/// Source lists for Lista fields, matched through CadastroAdicionalId; their Itens gain a
		/// placeholder at index 0 while the pickers are built.
		/// </summary>
		public List<CadastroAdicionalModel> CadastrosAdicionais { get; set; }
		/// <summary>
		/// Field id to the picker index currently selected, seeded with 0 for each Lista field and
		/// replaced on every selection change.
		/// </summary>
		public List<KeyValuePair<long, int>> CamposIndex { get; set; }
		/// <summary>
		/// Field id to the control created for it (Entry, WeldeliaDatePicker, Switch or
		/// WeldeliaPicker); validation and submission find controls only through this list.
		/// </summary>
		public List<KeyValuePair<long, object>> CamposObjetos { get; set; }

		public Cadastro()
		{
			InitializeComponent();

			try
			{
				BackgroundImage = FormatHelper.GetImageName("background2internas");
				// Init is async void, so only what it throws before its first await can reach the
				// catch below; later errors are handled inside Init.
				Init();
			}
			catch (Exception)
			{
				Navigation.PopAsync();
			}
			NavigationPage.SetBackButtonTitle(this, "");
		}

		async void Init()
		{
			try
			{
				IUnitOfWork unitOfWork = App.UnitOfWork;
				using (var servicoEmpresa = new EmpresaMobileService(unitOfWork))
				{
					// The company must be loaded before the extra fields are built; if it does not
					// allow sign-up, the button is hidden but the form is still shown.
					var empresa = await servicoEmpresa.Obter(true);

					PopularCamposAdicionais();

					if (!empresa.PermitirCadastro)
						btnCadastrar.IsVisible = false;
				}
			}
			catch (Exception ex)
			{
				ErrorHelper.TratarErro(this, "Init", ex);
				await Navigation.PopAsync();
			}
		}

		private void PopularCamposAdicionais()
		{
			try
			{
				CamposIndex = new List<KeyValuePair<long, int>>();
				CamposObjetos = new List<KeyValuePair<long, object>>();

				using (var servicoConfig = new ConfiguracaoMobileService(App.UnitOfWork))
				{
					Campos = servicoConfig.ListarCamposAdicionais();
					CadastrosAdicionais = servicoConfig.ListarCadastrosAdicionais();

					// Each group is ordered by the smallest OrdemExibicao among its fields: fields
					// with orders 3 and 1 in one group give it Ordem 1. Distinct works because the
					// anonymous type compares Grupo and Ordem by value, so each field of a group
					// yields the same pair.
					var grupos = Campos.Select(x => new { Grupo = x.Grupo, Ordem = Campos.Where(c => c.Grupo == x.Grupo).Min(c => c.OrdemExibicao) })
									.Distinct().ToList().OrderBy(x => x.Ordem);

					// The controls are added on the main thread; the query in grupos is only run
					// when this lambda enumerates it.
					Device.BeginInvokeOnMainThread(() =>
					{
						foreach (var grupo in grupos)
						{
							var template = GetTemplateGroup(grupo.Grupo);
							stackLayoutPrincipal.Children.Add(template);
						}

						if (grupos.Count() > 0)
						{
							// Removing and adding the button again moves it below the group frames
							// that were just added.
							stackLayoutPrincipal.Children.Remove(btnCadastrar);
							stackLayoutPrincipal.Children.Add(btnCadastrar);
						}
					});
				}
			}
			catch (Exception ex)
			{
				ErrorHelper.TratarErro(this, "PopularCamposAdicionais", ex);
				UserDialogs.Instance.HideLoading();
			}
		}

		private async void cadastrar_Clicked(object sender, EventArgs e)
		{
			try
			{
				// Nothing is sent while a check fails; the message is already shown by the
				// validation.
				if (!ValidaCamposObrigatorios())
					return;

				UserDialogs.Instance.ShowLoading(FormatHelper.GetString("Aguarde"));

				using (var servico = new UsuarioMobileService(App.UnitOfWork))
				{
					UsuarioCadastroModel cadastro = new UsuarioCadastroModel();

					cadastro.Nome = txtNomeReal.Text?.Trim();
					cadastro.Apelido = txtApelido.Text?.Trim();
					cadastro.Email = txtEmail.Text?.Trim();
					// The confirmation text is sent as the password; validation has already made
					// it equal to txtSenha.
					cadastro.Senha = txtConfSenha.Text?.Trim();
					cadastro.Telefone = txtCelular.Text?.Trim();
					cadastro.DeviceModel = CrossDeviceInfo.Current.Model;
					cadastro.DeviceToken = App.DeviceToken;
					cadastro.DeviceOS = App.DeviceOS;
					cadastro.LoginAutomatico = chkLogin.IsToggled;

					foreach (var campo in Campos)
					{
						var campoUsuario = new CampoAdicionalUsuarioModel { CampoAdicionalId = campo.Id };
						// The control is found by field id in CamposObjetos and cast to the type
						// its field type was built with in GetGroupStackLayout.
						var objetoView = CamposObjetos.FirstOrDefault(x => x.Key == campo.Id).Value;

						switch (campo.TipoCampoAdicional)
						{
							case TipoCampo.Int:
							case TipoCampo.Text:
								campoUsuario.Valor = (objetoView as Entry).Text;
								break;

							case TipoCampo.Data:
							case TipoCampo.DataHora:
							case TipoCampo.Hora:
								// The date is turned into UTC and written in the universal
								// sortable "u" form, such as 2020-01-31 13:45:00Z, whatever the
								// field type.
								campoUsuario.Valor = FormatHelper.GetUtcDate((objetoView as WeldeliaDatePicker).Date).ToString("u");
								break;

							case TipoCampo.Bool:
								// Sent as the text of the bool, that is "True" or "False".
								campoUsuario.Valor = (objetoView as Switch).IsToggled.ToString();
								break;

							case TipoCampo.Lista:
								var index = CamposIndex.FirstOrDefault(x => x.Key == campo.Id).Value;
								// The stored index maps straight into Itens because the
								// placeholder was inserted at position 0; with nothing chosen an
								// empty value is sent.
								campoUsuario.Valor = index > 0 ? CadastrosAdicionais.FirstOrDefault(x => x.Id == campo.CadastroAdicionalId).Itens[index].Valor : string.Empty;
								break;
						}

						cadastro.CamposAdicionais.Add(campoUsuario);
					}

					await servico.Cadastrar(cadastro);

					Device.BeginInvokeOnMainThread(() =>
					{
						try
						{
							UserDialogs.Instance.HideLoading();
							// A successful sign-up replaces the whole navigation stack with
							// RootPage instead of going back.
							Application.Current.MainPage = new RootPage();
						}
						catch (Exception ex)
						{
							ErrorHelper.TratarErro(this, "CadastrarClicked", ex);
						}
					});
				}
			}
			catch (Exception ex)
			{
				Device.BeginInvokeOnMainThread(() =>
			   {
				   try
				   {
					   UserDialogs.Instance.HideLoading();
					   // Any failure while building or sending the sign-up shows the exception
					   // message and hides the loading dialog.
					   DisplayAlert("", ex.Message, FormatHelper.GetString("OK"), FormatHelper.GetString("Cancelar"));
				   }
				   catch { }
			   });
			}
		}

		private void cboCampoAdicional_Changed(object sender, EventArgs e)
		{
			try
			{
				// The sender picker is found by reference among the stored controls, which gives
				// its field id.
				var objKeyValuePair = CamposObjetos.FirstOrDefault(x => x.Value == sender);
				var indexes = CamposIndex.FirstOrDefault(x => x.Key == objKeyValuePair.Key);
				// The old entry for this field is removed before the new index is added, so each
				// Lista field keeps one entry in CamposIndex.
				CamposIndex.Remove(indexes);

				CamposIndex.Add(new KeyValuePair<long, int>(objKeyValuePair.Key, (objKeyValuePair.Value as WeldeliaPicker).SelectedIndex));
			}
			catch { }

		}

		private bool ValidaCamposObrigatorios()
		{
			var validado = true;

			string msg = string.Empty;

			// The fixed fields are checked in order and only the first empty or invalid one sets
			// the message and takes focus.
			if (string.IsNullOrEmpty(txtNomeReal.Text))
			{
				msg = FormatHelper.GetString("InformeSeuNome");
				txtNomeReal.Focus();
			}

			else if (string.IsNullOrEmpty(txtEmail.Text))
			{
				msg = msg = FormatHelper.GetString("InformeSeuEmail");
				txtEmail.Focus();
			}
			else if (!IsValidEmail(txtEmail.Text.Trim()))
			{
				msg = FormatHelper.GetString("FavorInformarUmEmailValido");
				txtEmail.Focus();
			}
			else if (string.IsNullOrEmpty(txtSenha.Text))
			{
				msg = FormatHelper.GetString("FavorInformarSuaSenha");
				txtSenha.Focus();
			}
			else if (string.IsNullOrEmpty(txtConfSenha.Text))
			{
				msg = FormatHelper.GetString("FavorInformarAConfirmacaoDeSuaSenha");
				txtConfSenha.Focus();
			}
			else
			{
				// An empty result from ValidaSenhas means the passwords match and are long enough.
				msg = ValidaSenhas();
			}

			if (string.IsNullOrEmpty(msg))
			{
				// The extra fields are checked only when the fixed ones pass; the loop does not
				// stop, so when several fail the message of the last one is shown.
				foreach (var campo in Campos.Where(p => p.Obrigatorio))
				{
					var objetoView = CamposObjetos.FirstOrDefault(x => x.Key == campo.Id).Value;

					switch (campo.TipoCampoAdicional)
					{
						case TipoCampo.Int:
						case TipoCampo.Text:
							// Entries start with Text set to string.Empty, so this matches a field
							// that was never typed in.
							if ((objetoView as Xamarin.Forms.Entry).Text == string.Empty)
							{
								msg = FormatHelper.GetString("CampoObrigatorio", campo.Label);
								(objetoView as Xamarin.Forms.Entry).Focus();
							}
							break;

						case TipoCampo.Data:
						case TipoCampo.Hora:
						case TipoCampo.DataHora:
							// A required date's picker starts at MinValue, which it holds as
							// MinimumDate, so this fires while the date is left untouched.
							if ((objetoView as WeldeliaDatePicker).Date == (objetoView as WeldeliaDatePicker).MinimumDate)
							{
								msg = FormatHelper.GetString("CampoObrigatorio", campo.Label);
								(objetoView as WeldeliaDatePicker).Focus();
							}
							break;

						case TipoCampo.Bool:
							// A required Bool field is checked against all switches in its group:
							// the group passes if any one of them is on, and the message names the
							// group, not the field.
							var camposComuns = Campos.Where(p => p.Grupo == campo.Grupo && p.TipoCampoAdicional == TipoCampo.Bool).Select(p => p.Id).ToList();

							if (!CamposObjetos.Any(p => camposComuns.Contains(p.Key) && (p.Value as Switch).IsToggled == true))
							{
								msg = FormatHelper.GetString("CampoObrigatorio", campo.Grupo);
							}
							break;

						case TipoCampo.Lista:
							// Index 0 is the "Selecione" placeholder, so it means no item was
							// chosen.
							if ((objetoView as WeldeliaPicker).SelectedIndex == 0)
							{
								msg = FormatHelper.GetString("CampoObrigatorio", campo.Label);
								(objetoView as WeldeliaPicker).Focus();
							}
							break;
					}
				}
			}

			if (!string.IsNullOrEmpty(msg))
			{
				validado = false;

				Device.BeginInvokeOnMainThread(() =>
				{
					try
					{
						// A non-empty message marks the form invalid and is shown as an error for
						// 2000 ms.
						UserDialogs.Instance.ShowError(msg,2000);
					}
					catch (Exception ex)
					{
						ErrorHelper.TratarErro(this, "ValidarCampos", ex);
					}
				});
			}

			return validado;
		}

		private bool IsValidEmail(string email)
		{
			// Requires a letter or digit first, then letters or digits with single ., _, - or +
			// separators, an @, a domain of letters or digits split by single . or -, and a final
			// part of at least two letters; two separators in a row fail.
			var regex = new Regex(@"^[A-Za-z0-9](([_\.\-\+]?[a-zA-Z0-9]+)*)@([A-Za-z0-9]+)(([\.\-]?[a-zA-Z0-9]+)*)\.([A-Za-z]{2,})$");
			return regex.IsMatch(email);
		}

		string ValidaSenhas()
		{
			string msg = string.Empty;
			// Mismatch is reported before length: equal passwords of 5 characters give the message
			// with the minimum of 6.
			if (txtSenha.Text != txtConfSenha.Text)
				msg = FormatHelper.GetString("SenhasNaoCoferem");
			else if (txtConfSenha.Text.Length < 6)
				msg = FormatHelper.GetString("SuaSenhaDeTerAoMenosNCaracteres", 6);

			return msg;
		}


		private CustomFrame GetTemplateGroup(string grupo)
		{
			// Wraps the group layout in an outer bordered frame; one of these is added to the page
			// per group.
			var template = new CustomFrame()
			{
				OutlineColor = Color.White,
				BorderRadius = 5,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand,
				Padding = 0,
				BorderColor = Color.FromHex("999999"),
				BorderWidth = 1,
				Content = GetGroupStackLayout(grupo)
			};

			return template;
		}

		private StackLayout GetGroupStackLayout(string grupo)
		{
			var layout = new StackLayout
			{
				VerticalOptions = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = 0
			};

			// Header showing the group name above the group's fields.
			CustomFrame header = new CustomFrame()
			{
				OutlineColor = FormatHelper.Style.Colors.SessaoBackground,
				BorderRadius = 5,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand,
				BorderWidth = 0,
				Padding = 10,
				Content = new Label
				{
					Text = grupo,
					TextColor = FormatHelper.Style.Colors.SessaoTexto,
					FontSize = 16,
					FontAttributes = FontAttributes.Bold
				}
			};

			layout.Children.Add(header);

			StackLayout clayout = new StackLayout()
			{
				VerticalOptions = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(10, 5, 10, 10)
			};

			// Fields of this group in OrdemExibicao order; each control made below is also added
			// to CamposObjetos so it can be found by field id later.
			var camposFormato = Campos.Where(x => x.Grupo == grupo).ToList().OrderBy(x => x.OrdemExibicao);

			foreach (var campo in camposFormato)
			{
				// Cria objeto Label
				var label = new Label
				{
					FontSize = 15,
					FontAttributes = FontAttributes.Bold,
					VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false),
					HorizontalOptions = new LayoutOptions(LayoutAlignment.Start, false),
					LineBreakMode = LineBreakMode.WordWrap
				};
				// Switch labels get no colon because they sit beside the switch in a grid row.
				label.Text = campo.TipoCampoAdicional != TipoCampo.Bool ? $"{campo.Label}:" : $"{campo.Label}";

				switch (campo.TipoCampoAdicional)
				{
					//INT E TEXTO
					case TipoCampo.Int:
					case TipoCampo.Text:
						//Cria Objeto Entry (Text ou Numerico)
						var entry = new Entry()
						{
							FontSize = 14,
							Keyboard = campo.TipoCampoAdicional == TipoCampo.Text ? Keyboard.Text : Keyboard.Numeric,
							Text = string.Empty
						};

						clayout.Children.Add(label);
						clayout.Children.Add(entry);
						CamposObjetos.Add(new KeyValuePair<long, object>(campo.Id, entry));
						break;

					//DATAS
					case TipoCampo.Hora:
					case TipoCampo.Data:
					case TipoCampo.DataHora:
						//Cria objeto Picker
						var dataPicker = new WeldeliaDatePicker()
						{
							HeightRequest = 35,
							Format = FormatHelper.DataHora_DataSimples,
							// A required date starts with no date, so ValidarCampos can tell it was left untouched.
							Date = campo.Obrigatorio ? DateTime.MinValue : DateTime.Today
						};
						// Device.OnPlatform takes iOS, Android and Windows Phone actions in that
						// order, so Android gets size 14 and the others 16.
						Device.OnPlatform(() => dataPicker.FontSize = 16
							,
							() => dataPicker.FontSize = 14
							,
							() => dataPicker.FontSize = 16
							);

						clayout.Children.Add(label);
						clayout.Children.Add(dataPicker);
						CamposObjetos.Add(new KeyValuePair<long, object>(campo.Id, dataPicker));
						break;

					//Booleano
					case TipoCampo.Bool:

						//Cria objeto Switch
						var boolean = new Switch();
						boolean.IsToggled = false;
						boolean.HorizontalOptions = new LayoutOptions(LayoutAlignment.End, false);

						var grid = new Grid()
						{
							Padding = new Thickness(0,5,0,5),
							HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
						};
						// The label column takes the remaining width and the switch column only
						// what the switch needs, keeping the switch at the right edge.
						grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
						grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

						StackLayout switchLayout = new StackLayout
						{
							VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
							HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
						};
						switchLayout.Children.Add(boolean);

						grid.Children.Add(label, 0, 0);
						grid.Children.Add(boolean, 1, 0);

						clayout.Children.Add(grid);
						CamposObjetos.Add(new KeyValuePair<long, object>(campo.Id, boolean));
						break;

					// Lista
					case TipoCampo.Lista:
						var picker = new WeldeliaPicker()
						{
							HeightRequest = 35
						};

						Device.OnPlatform(() => picker.FontSize = 16
							,
							() => picker.FontSize = 14
							,
							() => picker.FontSize = 16
						);

						var cadastroAdicional = CadastrosAdicionais.FirstOrDefault(x => x.Id == campo.CadastroAdicionalId);

						if (cadastroAdicional != null && cadastroAdicional.Itens != null)
						{
							// The "Selecione" placeholder is inserted at index 0 of the shared
							// item list, so item positions match picker positions and index 0
							// means nothing chosen; the list is changed in place, so a second
							// field on the same list finds the placeholder already there.
							if (!cadastroAdicional.Itens.Any(x => x.Id == 0))
								cadastroAdicional.Itens.Insert(0, new CadastroAdicionalItemModel { Id = 0, Valor = FormatHelper.GetString("Selecione") });

							foreach (var item in cadastroAdicional.Itens)
							{
								picker.Items.Add(item.Valor);
							}
						}

						// Starts on the placeholder, which validation reads as nothing chosen.
						picker.SelectedIndex = 0;

						clayout.Children.Add(label);
						clayout.Children.Add(picker);
						CamposObjetos.Add(new KeyValuePair<long, object>(campo.Id, picker));
						// CamposIndex is seeded with 0 so cadastrar_Clicked finds an entry even if
						// the picker is never touched.
						CamposIndex.Add(new KeyValuePair<long, int>(campo.Id, 0));
						// The handler is attached after the initial index is set, so that setting
						// does not run cboCampoAdicional_Changed.
						picker.SelectedIndexChanged += cboCampoAdicional_Changed;
						break;
				}
			}

			layout.Children.Add(clayout);

			return layout;

		}
	}
}
