/*
 * Shows and edits the signed-in user's profile. The constructor starts PopularCampos, which loads
 * the states and the additional-field definitions, builds one framed panel per field group with a
 * control for each field, and then calls PopulaTela to fill every control from the profile. While
 * the page is visible it is registered as a profile observer, and UpdateItem repaints the page
 * with any profile pushed to it. The city is picked on a separate BuscarCidades page and comes
 * back through MessagingCenter. Salvar validates the form, copies all control values, additional
 * fields included as strings, back into the profile model, saves it and goes to the home tabs on
 * success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.MobileServices.Interfaces;
using Weldelia.Models;
using Weldelia.Models.CadastroAdicional;
using Weldelia.Models.CampoAdicional;
using Weldelia.Models.Configuracao;
using Weldelia.Models.Usuario;

namespace Weldelia.Mobile.Views.Pages
{
    public partial class MeuPerfil : KeyboardResizingAwareContentPage, IUsuarioPerfilObserver
    {
        /// <summary>
        /// Id of the chosen city, or null when none is chosen. SetCidade and PopulaTela set it, a
        /// real state change clears it, and Salvar clears the profile's city when it is null.
        /// </summary>
        public long? CidadeTag { get; set; }
        /// <summary>
        /// Position of the selected state in Estados, kept equal to cboEstado.SelectedIndex.
        /// cboEstado_Changed compares against it to detect a real change. Salvar stores a state
        /// only when it is above 0, because 0 is the placeholder and -1 means nothing is selected.
        /// </summary>
        public int EstadoTag { get; set; }

        /// <summary>
        /// Profile being edited. UpdateItem sets it, and PopulaTela or Salvar fetch it from the
        /// service only while it is still null.
        /// </summary>
        private UsuarioPerfilModel objPerfil;        
        /// <summary>
        /// States from the service with a "Selecione" placeholder inserted at 0, so each position
        /// here matches the same position in cboEstado's items.
        /// </summary>
        public List<EstadoModel> Estados { get; set; }       
        public List<CampoAdicionalModel> Campos { get; set; }
        public List<CadastroAdicionalModel> CadastrosAdicionais { get; set; }
        /// <summary>
        /// One pair per Cadastro field: the field Id and the selected position in that list's
        /// Itens, where 0 is the placeholder. Entries are replaced by removing and re-adding, and
        /// Salvar reads the selection from here rather than from the picker.
        /// </summary>
        public List<KeyValuePair<long, int>> CamposIndex { get; set; }
        /// <summary>
        /// Field Id paired with the control built for it in GetGroupStackLayout. Readers look a
        /// control up by Id and cast it according to the field's TipoCampoAdicional.
        /// </summary>
        public List<KeyValuePair<long, object>> CamposObjetos { get; set; }       
        /// <summary>
        /// True from the start of PopularCampos until its first PopulaTela has run on the main
        /// thread. UpdateItem only stores the profile while it is set.
        /// </summary>
        private bool carregando;

        /// <summary>
        /// Order matters: cboStatus.SelectedIndex is saved directly as objPerfil.Status and
        /// restored from it, so each entry's position is its status code. For example, index 3 is
        /// the Status_Ausente entry.
        /// </summary>
        readonly List<string> Status = new List<string>
        {
            FormatHelper.GetString("Status_OffLine"),
            FormatHelper.GetString("Status_OnLinePublico"),
            FormatHelper.GetString("Status_OnLine"),
            FormatHelper.GetString("Status_Ausente"),
            FormatHelper.GetString("Status_Ocupado")
        };

        /// <summary>
        /// PopularCampos is async void and is not awaited, so the constructor returns at its first
        /// await. Errors raised after that point are handled by PopularCampos's own catch, not by
        /// the catch here.
        /// </summary>
        public MeuPerfil()
        {
            InitializeComponent();

            try
            {
                this.BackgroundImage = FormatHelper.GetImageName("background2internas");

                NavigationPage.SetHasNavigationBar(this, true);
                NavigationPage.SetBackButtonTitle(this, string.Empty); //setado assim pois o did appear da main page estava mostrando Perfil

                PopularCampos();
            }
            catch (Exception Ex)
            {
                ErrorHelper.TratarErro(this, "Load", Ex);
            }
        }

        /// <summary>
        /// Opens the city search for the selected state. The subscription is made before the page
        /// is pushed so that the "CidadeSelecioanda" message reaches SetCidade. The state Id is
        /// found by matching the picker's shown name against Estados.
        /// </summary>
        private void cboCidade_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                if (cboEstado.SelectedIndex >= 0)
                {
                    MessagingCenter.Subscribe<BuscarCidades, CidadeModel>(this, "CidadeSelecioanda", SetCidade);  

                    long EstadoId = Estados.FirstOrDefault(x => x.Nome == cboEstado.Items[cboEstado.SelectedIndex]).Id;                  
                    this.Navigation.PushAsync(new BuscarCidades(EstadoId));
                }

                else
                {
                    UserDialogs.Instance.ShowError(FormatHelper.GetString("SelecioneUmEstado"), 2000);
                }
            }
            catch(Exception ex)
            {
                ErrorHelper.TratarErro(this, "cboCidade_Focused", ex);
            }   
        }

        /// <summary>
        /// Receives the city chosen on BuscarCidades, keeps its Id in CidadeTag and shows its name.
        /// It then unsubscribes, so each focus of cboCidade takes exactly one selection.
        /// </summary>
        private void SetCidade(object sender, CidadeModel EventArgs)
        {
            try
            {               
                long CidadeId = EventArgs.Id;
                string CidadeNome = EventArgs.Nome;

                this.CidadeTag = CidadeId;
                cboCidade.Text = CidadeNome;

                MessagingCenter.Unsubscribe<BuscarCidades, CidadeModel>(this, "CidadeSelecioanda");
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "SetCidade", ex);
            }
        }

        /// <summary>
        /// Registration lets profile changes reach UpdateItem while the page is shown.
        /// OnDisappearing removes it again.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                UsuarioMobileService.RegistrarObservador(this);               
            }
            catch (Exception Ex)
            {
                ErrorHelper.TratarErro(this, "OnAppearing", Ex, false);
            }           
        }

        /// <summary>
        /// Pairs with OnAppearing so the service stops calling UpdateItem once the page is hidden.
        /// Any exception is swallowed.
        /// </summary>
        protected override void OnDisappearing()
        {
            try
            {
                UsuarioMobileService.RemoverObservador(this);
                base.OnDisappearing();
            }
            catch { }
        }

        /// <summary>
        /// Acts only on a real change of index. A city belongs to one state, so the chosen city is
        /// reset to the placeholder text. PopulaTela sets EstadoTag before SelectedIndex, so its
        /// own selection finds no change here and keeps the loaded city.
        /// </summary>
        private void cboEstado_Changed(object sender, EventArgs e)
        {
            try
            {
                if (EstadoTag != cboEstado.SelectedIndex)
                {
                    EstadoTag = cboEstado.SelectedIndex;

                    //limpa a cidade 
                    CidadeTag = null;
                    cboCidade.Text = FormatHelper.GetString("Selecione");
                }
            }
            catch { }
        }

        /// <summary>
        /// Finds the field whose picker raised the event by comparing the sender with the stored
        /// controls, then replaces that field's CamposIndex entry. For example, if the picker of
        /// field 7 moves to position 2, the entry (7, old) is removed and (7, 2) is added.
        /// </summary>
        private void cboCampoAdicional_Changed(object sender, EventArgs e)
        {
            try
            {
                var objKeyValuePair = CamposObjetos.FirstOrDefault(x => x.Value == sender);

                //  Remover o valor anterior
                var itemRemovido = CamposIndex.FirstOrDefault(x => x.Key == objKeyValuePair.Key);
                CamposIndex.Remove(itemRemovido);

                //  Incluir o novo valor
                CamposIndex.Add(new KeyValuePair<long, int>(objKeyValuePair.Key, ((WeldeliaPicker)objKeyValuePair.Value).SelectedIndex));
            }
            catch { }
        }

        /// <summary>
        /// Observer callback from the user service. The repaint is posted to the main thread.
        /// During the first load only the profile is stored, and the PopulaTela queued by
        /// PopularCampos then uses it, because PopulaTela fetches a profile only when objPerfil is
        /// null.
        /// </summary>
        public void UpdateItem(UsuarioPerfilModel item)
        {
            objPerfil = item;

            if (!carregando)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    PopulaTela();
                });
            }
        }

        /// <summary>
        /// Loads the data that the profile fill depends on, in order. First the states go into
        /// cboEstado. Then the field definitions are loaded and the group panels are built, which
        /// registers their controls. Only after that does PopulaTela run, so its lookups by field
        /// Id find controls.
        /// </summary>
        private async void PopularCampos()
        {
            try
            {
                carregando = true;
                await Task.Delay(100);
                UserDialogs.Instance.ShowLoading(FormatHelper.GetString("CarregandoEstados"));

                using (var servico = new ConfiguracaoMobileService(App.UnitOfWork))
                {
                    Estados = await servico.ListarEstados("BRA");
                    // The placeholder at 0 keeps the positions in Estados equal to cboEstado's
                    // item positions, which EstadoTag and PopulaTela rely on.
                    Estados.Insert(0, new EstadoModel() { Id = 0, Nome = FormatHelper.GetString("Selecione"), Sigla = "SL", Pais = "Brasil" });

                    foreach (var p in Estados)
                        cboEstado.Items.Add(p.Nome);
                }

                // These lists are created before any group panel is built, because
                // GetGroupStackLayout adds to both of them.
                CamposIndex = new List<KeyValuePair<long, int>>();
                CamposObjetos = new List<KeyValuePair<long, object>>();

                //  Carregar Campos Adicionais, se houver
                using (var servico = new ConfiguracaoMobileService(App.UnitOfWork))
                {
                    Campos = servico.ListarCamposAdicionais();
                    CadastrosAdicionais = servico.ListarCadastrosAdicionais();

                    // Distinct group names ordered by the smallest OrdemExibicao among their
                    // fields. Distinct compares the anonymous objects by value. For example, group
                    // A with orders 5 and 2 and group B with order 3 give A(2) and then B(3).
                    var grupos = Campos.Select(x => new { x.Grupo, Ordem = Campos.Where(c => c.Grupo == x.Grupo).Min(c => c.OrdemExibicao) }).Distinct().ToList().OrderBy(x => x.Ordem);

                    // Panels are added on the main thread. PopulaTela runs after they exist, and
                    // carregando is cleared only then, so UpdateItem cannot repaint a half-built
                    // form.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        foreach (var g in grupos)
                        {
                            var GrupoPanel = GetTemplateGroup(g.Grupo);
                            this.stackLayoutPrincipal.Children.Add(GrupoPanel);
                        }

                        PopulaTela();
                        carregando = false;
                    });
                }

                // This runs right after the work is posted, which can be before the posted panel
                // building has run.
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception Ex)
            {
                ErrorHelper.TratarErro(this, "PopularEstados", Ex, false);
                UserDialogs.Instance.HideLoading();
            }
        }

        private async void PopularCamposAdicionais()
        {
            try
            {
                await Task.Delay(100);
                UserDialogs.Instance.ShowLoading(FormatHelper.GetString("CarregandoEstados"));                

                UserDialogs.Instance.HideLoading();
            }
            catch (Exception Ex)
            {
                ErrorHelper.TratarErro(this, "PopularCamposAdicionais", Ex, false);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Fills the controls from objPerfil, fetching it with ObterPerfil(true) when none is held,
        /// and returns without changes if none is found. The inner catch reports errors in filling
        /// the controls apart from errors in getting the profile.
        /// </summary>
        private async void PopulaTela()
        {
            try
            {
                using (var servico = new UsuarioMobileService(App.UnitOfWork))
                {
                    if (objPerfil == null)
                        objPerfil = await servico.ObterPerfil(true);

                    if (objPerfil == null)
                        return;

                    try
                    {
                        //  Carregar dados da tela
                        txtNome.Text = objPerfil.Nome;
                        txtEmail.Text = objPerfil.Email;
                        txtTelefone.Text = objPerfil.Telefone;

                        // With no birth date the picker is set to MinValue. Salvar turns a date
                        // equal to the picker's MinimumDate back into null.
                        if (objPerfil.DataNascimento.HasValue)
                            txtNascimento.Date = objPerfil.DataNascimento.Value;
                        else
                            txtNascimento.Date = DateTime.MinValue;

                        txtApelido.Text = objPerfil.Apelido;
                        txtMensagem.Text = objPerfil.Mensagem;

                        // The items are cleared first because PopulaTela can run again through
                        // UpdateItem, and refilling would otherwise add the status entries twice.
                        cboStatus.Items.Clear();
                        foreach (var objStatus in Status)
                        {
                            cboStatus.Items.Add(objStatus);
                        }
                        cboStatus.SelectedIndex = objPerfil.Status;

                        // This is skipped until the states are loaded. EstadoTag is set before
                        // SelectedIndex so cboEstado_Changed sees no change and does not reset the
                        // city. FindIndex gives -1 for an Id missing from Estados.
                        if (objPerfil.EstadoId != null && cboEstado.Items != null && cboEstado.Items.Any())
                        {
                            var indexEstado = Estados.FindIndex(n => n.Id == objPerfil.EstadoId);
                            this.EstadoTag = indexEstado;
                            cboEstado.SelectedIndex = indexEstado;
                        }

                        // A profile without a city Id leaves CidadeTag as it was. The shown name
                        // is still taken from the profile.
                        if (objPerfil.CidadeId != null)
                        {
                            this.CidadeTag = objPerfil.CidadeId;
                        }

                        cboCidade.Text = objPerfil.Cidade;

                        // Carregar campos adicionais dinamicamente
                        if (objPerfil.CamposAdicionais.Any())
                        {
                            // Additional fields are filled only when the profile has stored
                            // values. Each field's control is found by field Id and cast by type,
                            // and fields without a stored value keep their current control state.
                            foreach (var campo in this.Campos)
                            {
                                var objCampo = CamposObjetos.FirstOrDefault(x => x.Key == campo.Id).Value;
                                var campoAdicionalUsuario = objPerfil.CamposAdicionais.FirstOrDefault(x => x.CampoAdicionalId == campo.Id);
                                if (campoAdicionalUsuario != null)
                                {
                                    switch (campo.TipoCampoAdicional)
                                    {
                                        case TipoCampo.Texto:
                                        case TipoCampo.Numerico:
                                            ((Entry)objCampo).Text = campoAdicionalUsuario.Valor;
                                            break;
                                        // Stored dates are text. Salvar writes them in the "u"
                                        // format, and Convert.ToDateTime parses them back here.
                                        case TipoCampo.Data:
                                        case TipoCampo.DataHora:
                                        case TipoCampo.Hora:
                                            ((WeldeliaDatePicker)objCampo).Date = Convert.ToDateTime(campoAdicionalUsuario.Valor);
                                            break;
                                        // Booleans are stored as bool.ToString text
                                        // ("True"/"False"), which Convert.ToBoolean reads back.
                                        case TipoCampo.Booleano:
                                            ((Switch)objCampo).IsToggled = Convert.ToBoolean(campoAdicionalUsuario.Valor);
                                            break;
                                        case TipoCampo.Cadastro:
                                            // Finds the stored value's position in Itens, which
                                            // includes the placeholder at 0. CamposIndex is
                                            // updated to match because Salvar reads from there,
                                            // not from the picker.
                                            // A value no longer among the items, or a list not
                                            // found, selects the placeholder.
                                            var indexValorValido = Math.Max(0, CadastrosAdicionais.FirstOrDefault(x => x.Id == campo.CadastroAdicionalId)?.Itens.FindIndex(x => x.Valor == campoAdicionalUsuario.Valor) ?? 0);

                                            ((WeldeliaPicker)objCampo).SelectedIndex = indexValorValido;

                                            // Remove-then-add keeps a single entry per field,
                                            // holding the position just selected.
                                            var itemRemovido = CamposIndex.FirstOrDefault(x => x.Key == campo.Id);
                                            CamposIndex.Remove(itemRemovido);

                                            CamposIndex.Add(new KeyValuePair<long, int>(campo.Id, indexValorValido));
                                            break;
                                    }
                                }
                                else
                                {
                                    // A Cadastro field without a stored value shows the position
                                    // already in CamposIndex, which is 0 unless the user changed
                                    // it since the form was built.
                                    if (campo.TipoCampoAdicional == TipoCampo.Cadastro)
                                        ((WeldeliaPicker)objCampo).SelectedIndex = CamposIndex.FirstOrDefault(x => x.Key == campo.Id).Value;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.TratarErro(this, "PopulaTela", ex, false);
                    }
                }
            }
            catch (Exception Ex)
            {
                ErrorHelper.TratarErro(this, "PopularTela", Ex, false);
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure. Each failure shows an error for 2000
        /// ms and, for most field types, focuses the offending control. Name and email must be
        /// non-blank after trimming.
        /// </summary>
        async Task<bool> ValidarCampos()
        {
            if (this.txtNome.Text.Trim().Length == 0)
            {
                UserDialogs.Instance.ShowError(FormatHelper.GetString("NomeObrigatorio"), 2000);
                return false;
            }

            if (this.txtEmail.Text.Trim().Length == 0)
            {
                UserDialogs.Instance.ShowError(FormatHelper.GetString("EmailObrigatorio"), 2000);
                return false;
            }

            //  Verificar campos adicionais obrigatórios
            foreach (var campo in this.Campos.Where(p => p.Obrigatorio))
            {
                // The control registered for this required field, cast below according to its
                // type.
                var objCampo = CamposObjetos.FirstOrDefault(x => x.Key == campo.Id).Value;

                switch (campo.TipoCampoAdicional)
                {
                    case TipoCampo.Texto:
                    case TipoCampo.Numerico:
                        // Only an exactly empty text fails. Entries start as string.Empty, so text
                        // made only of spaces passes.
                        if (((Entry)objCampo).Text == string.Empty)
                        {
                            UserDialogs.Instance.ShowError(FormatHelper.GetString("CampoObrigatorio", campo.Label), 2000);
                            ((Entry)objCampo).Focus();
                            return false;
                        }
                        break;

                    case TipoCampo.Data:
                    case TipoCampo.DataHora:
                    case TipoCampo.Hora:
                        var valor = ((WeldeliaDatePicker)objCampo).Date;
                        // MinimumDate is the "no date" value (the picker holds MinValue as
                        // MinimumDate), where a required date starts, as the birth date does.
                        if (((WeldeliaDatePicker)objCampo).Date == ((WeldeliaDatePicker)objCampo).MinimumDate)
                        {
                            UserDialogs.Instance.ShowError(FormatHelper.GetString("CampoObrigatorio", campo.Label), 2000);
                            ((WeldeliaDatePicker)objCampo).Focus();
                            return false;
                        }
                        break;

                    case TipoCampo.Booleano:
                        // A required switch is satisfied when any Booleano field of the same group
                        // is on. For example, in a group of three switches with one of them on,
                        // every required switch there passes. The error names the group rather
                        // than the field.
                        var camposComuns = Campos.Where(p => p.Grupo == campo.Grupo & p.TipoCampoAdicional == TipoCampo.Booleano).Select(p => p.Id).ToList();
                        var temSelecionado = CamposObjetos.Any(p => camposComuns.Contains(p.Key) && ((Switch)p.Value).IsToggled);

                        if (!temSelecionado)
                        {
                            UserDialogs.Instance.ShowError(FormatHelper.GetString("CampoObrigatorio", campo.Grupo), 2000);    
                            return false;
                        }
                        break;

                    case TipoCampo.Cadastro:
                        // Position 0 is the "Selecione" placeholder, so it counts as nothing
                        // chosen.
                        if (((WeldeliaPicker)objCampo).SelectedIndex == 0)
                        {
                            UserDialogs.Instance.ShowError(FormatHelper.GetString("CampoObrigatorio", campo.Label), 2000);
                            ((WeldeliaPicker)objCampo).Focus();
                            return false;
                        }
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Validation runs before the loading dialog appears. The finally block hides the dialog on
        /// every path, including the early return when no profile can be fetched with
        /// ObterPerfil(false). On a false result from SalvarPerfil the page stays open.
        /// </summary>
        public async void Salvar(object sender, EventArgs e)
        {
            try
            {
                bool camposValidados = await ValidarCampos();
                if (!camposValidados)
                    return;
                UserDialogs.Instance.ShowLoading(FormatHelper.GetString("SalvandoCadastro"));

                using (var servico = new UsuarioMobileService(App.UnitOfWork))
                {
                    if (objPerfil == null)
                        objPerfil = await servico.ObterPerfil(false);

                    if (objPerfil == null)
                        return;

                    objPerfil.Nome = txtNome.Text.Trim();
                    objPerfil.Email = txtEmail.Text.Trim();
                    // Optional texts are stored as the empty string when null or empty, and
                    // trimmed otherwise. The same rule applies to Apelido and Mensagem.
                    objPerfil.Telefone = string.IsNullOrEmpty(txtTelefone.Text) ? string.Empty : txtTelefone.Text.Trim();
                    // The untouched MinValue date set by PopulaTela maps back to no birth date.
                    if (txtNascimento.Date == txtNascimento.MinimumDate)
                        objPerfil.DataNascimento = null;
                    else
                        objPerfil.DataNascimento = txtNascimento.Date;

                    objPerfil.Apelido = string.IsNullOrEmpty(txtApelido.Text) ? string.Empty : txtApelido.Text.Trim();
                    objPerfil.Mensagem = string.IsNullOrEmpty(txtMensagem.Text) ? string.Empty : txtMensagem.Text.Trim();
                    objPerfil.Status = cboStatus.SelectedIndex;

                    // Both the placeholder (0) and no selection (-1) store no state.
                    if (EstadoTag > 0)
                        objPerfil.EstadoId = Estados[EstadoTag].Id;
                    else
                        objPerfil.EstadoId = null;

                    // The city name saved is the text shown in cboCidade.
                    if (CidadeTag != null)
                    {
                        objPerfil.CidadeId = Convert.ToInt64(CidadeTag);
                        objPerfil.Cidade = cboCidade.Text;
                    }
                    else
                    {
                        objPerfil.CidadeId = null;
                        objPerfil.Cidade = String.Empty;
                    }

                    // Every defined field is written, including untouched ones. A field with no
                    // stored value gets a new record carrying its CampoAdicionalId.
                    foreach (var campo in this.Campos)
                    {
                        string valor = string.Empty;
                        var campoAdicionalUsuario = objPerfil.CamposAdicionais.FirstOrDefault(x => x.CampoAdicionalId == campo.Id);

                        if (campoAdicionalUsuario == null)
                        {
                            campoAdicionalUsuario = new CampoAdicionalUsuarioModel();
                            campoAdicionalUsuario.CampoAdicionalId = campo.Id;
                        }

                        var objCampo = CamposObjetos.FirstOrDefault(x => x.Key == campo.Id).Value;

                        switch (campo.TipoCampoAdicional)
                        {
                            case TipoCampo.Texto:
                            case TipoCampo.Numerico:
                                campoAdicionalUsuario.Valor = ((Entry)objCampo).Text;
                                break;

                            case TipoCampo.Data:
                            case TipoCampo.DataHora:
                            case TipoCampo.Hora:
                                // The date is passed through FormatHelper.GetUtcDate and written
                                // in the "u" universal sortable pattern, yyyy-MM-dd HH:mm:ssZ,
                                // which PopulaTela parses back.
                                campoAdicionalUsuario.Valor = (FormatHelper.GetUtcDate(((WeldeliaDatePicker)objCampo).Date)).ToString("u");
                                break;

                            case TipoCampo.Booleano:
                                campoAdicionalUsuario.Valor = ((Switch)objCampo).IsToggled.ToString();
                                break;

                            case TipoCampo.Cadastro:
                                var index = CamposIndex.FirstOrDefault(x => x.Key == campo.Id).Value;
                                // CamposIndex holds a position in Itens, placeholder included.
                                // Index 0, the placeholder, saves an empty value.
                                campoAdicionalUsuario.Valor = index > 0 ? CadastrosAdicionais.FirstOrDefault(x => x.Id == campo.CadastroAdicionalId).Itens[index].Valor : string.Empty;

                                break;
                        }

                        // A value created just now is added to the list once, even when an
                        // earlier save failed. Existing values were changed in place.
                        if (!objPerfil.CamposAdicionais.Contains(campoAdicionalUsuario))
                            objPerfil.CamposAdicionais.Add(campoAdicionalUsuario);
                    }

                    // On success the root page switches to TabbedHome. A false result shows
                    // nothing here and leaves the form as it is.
                    var salvarPerfil = await servico.SalvarPerfil(objPerfil);

                    if (salvarPerfil)
                    {
                       (Application.Current.MainPage as RootPage).NavigateTo(typeof(TabbedHome));                       
                    }
                }
            }
            catch (Exception Ex)
            {
                ErrorHelper.TratarErro(this, "Salvar", Ex, true);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Pushes the password change page with animation.
        /// </summary>
        async void AlterarSenha(object sender, EventArgs e)
        {
            await this.Navigation.PushAsync(new AlterarSenhaPage(), true);
        }

        #region Template NOVO
        /// <summary>
        /// Wraps one group's panel in a bordered frame with rounded corners.
        /// </summary>
        private CustomFrame GetTemplateGroup(string grupo)
        {
            return new CustomFrame
            {
                OutlineColor = Color.White,
                BorderRadius = 5,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = 0,
                BorderColor = Color.FromHex("999999"),
                BorderWidth = 1,

                Content = GetGroupStackLayout(grupo)
            };
        }

        /// <summary>
        /// Builds a title bar with the group name, then a label and a control for each field of the
        /// group in OrdemExibicao order. Each control is registered in CamposObjetos as a side
        /// effect, and lookups there use FirstOrDefault, so the first control registered for an Id
        /// is the one read.
        /// </summary>
        private StackLayout GetGroupStackLayout(string grupo)
        {
            var stack = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = 0
            };


            var titiloPainel = new CustomFrame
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
            stack.Children.Add(titiloPainel);

            var stackPanel = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 5, 10, 10)
            };

            foreach (var campo in Campos.Where(x => x.Grupo == grupo).ToList().OrderBy(x => x.OrdemExibicao))
            {
                var label = new Label
                {
                    Text = (campo.TipoCampoAdicional == TipoCampo.Booleano) ? string.Format("{0}", campo.Label) : string.Format("{0}:", campo.Label),
                    FontSize = 15,
                    VerticalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                    HorizontalOptions = new LayoutOptions(LayoutAlignment.Start, false),
                    LineBreakMode = LineBreakMode.WordWrap,
                    FontAttributes = Xamarin.Forms.FontAttributes.Bold
                };

                switch (campo.TipoCampoAdicional)
                {
                    case TipoCampo.Texto:
                        var txt = new Entry { FontSize = 14, Keyboard = Keyboard.Text, Text = string.Empty };
                        stackPanel.Children.Add(label);
                        stackPanel.Children.Add(txt);
                        this.CamposObjetos.Add(new KeyValuePair<long, object>(campo.Id, txt));
                        break;

                    case TipoCampo.Numerico:
                        var txtNum = new Entry { FontSize = 14, Keyboard = Keyboard.Numeric, Text = string.Empty };
                        stackPanel.Children.Add(label);
                        stackPanel.Children.Add(txtNum);
                        this.CamposObjetos.Add(new KeyValuePair<long, object>(campo.Id, txtNum));

                        break;

                    case TipoCampo.Data:
                    case TipoCampo.DataHora:
                    case TipoCampo.Hora:
                        var datapicker = new WeldeliaDatePicker
                        {
                            HeightRequest = 35,
                            Format = FormatHelper.DataHora_DataSimples,
                            // A required date starts with no date, so ValidarCampos can tell it was left untouched.
                            Date = campo.Obrigatorio ? DateTime.MinValue : DateTime.Today
                        };
                        // The font size depends on the platform: 16 on iOS and WinPhone, 14 on
                        // Android.
                        Device.OnPlatform(
                            iOS: () => { datapicker.FontSize = 16f; },
                            Android: () => { datapicker.FontSize = 14; },
                            WinPhone: () => { datapicker.FontSize = 16; });

                        stackPanel.Children.Add(label);
                        stackPanel.Children.Add(datapicker);
                        this.CamposObjetos.Add(new KeyValuePair<long, object>(campo.Id, datapicker));

                        break;

                    case TipoCampo.Booleano:
                        var chk = new Switch();
                        chk.IsToggled = false;
                        chk.HorizontalOptions = new LayoutOptions(LayoutAlignment.End, false);

                        // Label in a star column and switch in an auto column, so the switch sits
                        // at the right edge and the label takes the rest of the row.
                        var contentGrid = new Grid
                        {
                            Padding = new Thickness(0, 5, 0, 5),
                            HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                        };

                        contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                        contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                        var stackAux = new StackLayout()
                        {
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        };

                        stackAux.Children.Add(chk);

                        contentGrid.Children.Add(label, 0, 0);
                        contentGrid.Children.Add(chk, 1, 0);

                        stackPanel.Children.Add(contentGrid);
                        this.CamposObjetos.Add(new KeyValuePair<long, object>(campo.Id, chk));
                        break;

                    case TipoCampo.Cadastro:
                        var picker = new WeldeliaPicker
                        {
                            HeightRequest = 35,
                        };
                        Device.OnPlatform(
                             iOS: () => { picker.FontSize = 16f; },
                             Android: () => { picker.FontSize = 14; },
                             WinPhone: () => { picker.FontSize = 16; });

                        var tabelaCadastro = CadastrosAdicionais.FirstOrDefault(x => x.Id == campo.CadastroAdicionalId);
                        // The placeholder goes into the shared Itens list itself, so positions in
                        // Itens match picker positions. PopulaTela and Salvar depend on this
                        // match.
                        if (tabelaCadastro != null && tabelaCadastro.Itens != null)
                        {
                            // A second field on the same list finds the placeholder already there.
                            if (!tabelaCadastro.Itens.Any(x => x.Id == 0))
                                tabelaCadastro.Itens.Insert(0, new CadastroAdicionalItemModel() { Id = 0, Valor = FormatHelper.GetString("Selecione") });
                            foreach (var item in tabelaCadastro.Itens)
                                picker.Items.Add(item.Valor);
                        }

                        // The handler is attached after this initial selection, so it does not
                        // fire here. CamposIndex is seeded with 0 directly instead.
                        picker.SelectedIndex = 0;

                        stackPanel.Children.Add(label);
                        stackPanel.Children.Add(picker);
                        this.CamposObjetos.Add(new KeyValuePair<long, object>(campo.Id, picker));
                        this.CamposIndex.Add(new KeyValuePair<long, int>(campo.Id, 0));
                        picker.SelectedIndexChanged += cboCampoAdicional_Changed;
                        break;
                }
            }

            stack.Children.Add(stackPanel);

            return stack;
        }
        #endregion
    }
}
