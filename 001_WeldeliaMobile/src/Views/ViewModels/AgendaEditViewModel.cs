/*
 * Backs a page that creates or edits one appointment and saves it through AgendaMobileService.
 * Init must run first: it prepares or loads the model, splits its start and end into local date
 * and time fields, and loads the category list. The date and time setters push the other endpoint
 * so that the end does not land before the start, and the category index copies the chosen
 * category onto the model. On save, the fields are rebuilt into UTC values and the model is saved.
 * Navigation then depends on whether the appointment was new or its dates changed.
 */
using System;
using System.Windows.Input;
using DLToolkit.PageFactory;
using System.Collections.Generic;
using System.Linq;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileModels;
using Acr.UserDialogs;
using Xamarin.Forms;
using Weldelia.Mobile.MobileServices;

namespace Weldelia.Mobile.Views.ViewModels
{
    public class AgendaEditViewModel : BasePageModel
    {
        public string Icone { get { return GetField<string>(); } set { SetField(value); } }
        public string Titulo { get { return GetField<string>(); } set { SetField(value); } }

        /// <summary>
        /// Set by Init: true when the incoming model has Id 0. It decides where SalvarCommandCall
        /// navigates after saving.
        /// </summary>
        public bool Novo { get; private set; }

        public ICommand SalvarCommand { get { return GetField<ICommand>(); } set { SetField(value); } }

        public CompromissoMobileModel Compromisso { get { return GetField<CompromissoMobileModel>(); } set { SetField(value); } }
        public List<CompromissoCategoriaMobileModel> Categorias { get { return GetField<List<CompromissoCategoriaMobileModel>>(); } set { SetField(value); } }
        /// <summary>
        /// Replaces the model's category only for a non-negative index with a non-empty list. A
        /// value of -1, which IndexOf returns when nothing matches, keeps the current category, and
        /// saving is refused while it stays negative.
        /// </summary>
        public int CategoriaIndex
        {
            get { return GetField<int>(); }
            set
            {
                SetField(value);
                if (Compromisso != null)
                {
                    if (Categorias != null && Categorias.Count > 0 && value >= 0)
                        Compromisso.Categoria = Categorias[value];

                    if (Compromisso.Categoria != null)
                        Compromisso.CompromissoCategoriaId = Compromisso.Categoria.Id;

                    // The category fields are changed inside the object, not through the
                    // Compromisso setter, so the change is raised by hand for bindings.
                    OnPropertyChanged("Compromisso");
                }
            }
        }

        public DateTime DataInicial
        {
            get { return GetField<DateTime>(); }
            set
            {
                SetField(value);
                // Moving the start past the end drags the end along. For example, a start moved to
                // the 10th with an end on the 8th sets the end to the 10th. The dates are then
                // equal, so an end time of 09:00 before a 14:00 start becomes 14:00.
                if (DataFinal < DataInicial)
                    DataFinal = DataInicial;
                if (DataInicial == DataFinal && HoraFinal < HoraInicial)
                    HoraFinal = HoraInicial;
            }
        }

        public DateTime DataFinal
        {
            get { return GetField<DateTime>(); }
            set
            {
                SetField(value);
                // Moving the end before the start pulls the start back instead, so the field just
                // edited keeps its value.
                if (DataFinal < DataInicial)
                    DataInicial = DataFinal;
                if (DataInicial == DataFinal && HoraFinal < HoraInicial)
                    HoraFinal = HoraInicial;
            }
        }

        public TimeSpan HoraInicial
        {
            get { return GetField<TimeSpan>(); }
            set
            {
                SetField(value);
                if (DataInicial == DataFinal && HoraFinal < HoraInicial)
                    HoraFinal = HoraInicial;
            }
        }

        public TimeSpan HoraFinal
        {
            get { return GetField<TimeSpan>(); }
            set
            {
                SetField(value);
                // Here the start time is pulled back to the end time rather than the end pushed
                // forward, again favouring the edited field.
                if (DataInicial == DataFinal && HoraFinal < HoraInicial)
                    HoraInicial = HoraFinal;
            }
        }

        public AgendaEditViewModel()
        {
            Icone = "edit";
            Titulo = FormatHelper.GetString("Compromisso");

            SalvarCommand = new PageFactoryCommand(SalvarCommandCall);
        }

        public async void Init(CompromissoMobileModel model, bool diaTodo = false)
        {
            try
            {
                using (var servico = new AgendaMobileService(App.UnitOfWork))
                {
                    // A new appointment gets a default end: one day after the start when all-day,
                    // otherwise one hour after (09:00 gives 10:00).
                    if (model.Id == 0)
                    {
                        Novo = true;
                        model.DataHoraFinal = diaTodo ? model.DataHoraInicial.AddDays(1) : model.DataHoraInicial.AddHours(1);
                        model.UsuarioId = servico.Sessao.UserId;
                        Compromisso = model;
                    }
                    else
                    {
                        Novo = false;
                        Compromisso = servico.Obter(model.Id);
                    }
                    // The order matters because each setter clamps. On first use DataFinal is
                    // still default(DateTime), so setting DataInicial copies it over, and the
                    // later DataFinal and HoraFinal assignments then put in the real end.
                    DataInicial = FormatHelper.GetLocalDate(Compromisso.DataHoraInicial).Date;
                    HoraInicial = FormatHelper.GetLocalDate(Compromisso.DataHoraInicial).TimeOfDay;
                    DataFinal = FormatHelper.GetLocalDate(Compromisso.DataHoraFinal).Date;
                    HoraFinal = FormatHelper.GetLocalDate(Compromisso.DataHoraFinal).TimeOfDay;

                    Categorias = await servico.ListarCategorias();
                    // Runs after Categorias is set so the setter can resolve the category. It
                    // yields -1 when the stored category id is not in the list.
                    CategoriaIndex = Categorias.IndexOf(Categorias.FirstOrDefault(p => p.Id == Compromisso.CompromissoCategoriaId));
                }
            }
            catch (Exception e)
            {
                ErrorHelper.TratarErro(this, "Init", e);
            }
        }

        async void SalvarCommandCall()
        {
            try
            {
                if (String.IsNullOrEmpty(Compromisso.Titulo))
                {
                    await UserDialogs.Instance.AlertAsync(FormatHelper.GetString("TituloObrigatorio"));
                    return;
                }
                // Checks the index, not the model's category, so an unmatched category blocks
                // saving.
                if (CategoriaIndex < 0)
                {
                    await UserDialogs.Instance.AlertAsync(FormatHelper.GetString("CategoriaObrigatoria"));
                    return;
                }
                else
                {
                    UserDialogs.Instance.ShowLoading(FormatHelper.GetString("Aguarde"));
                    using (var servico = new AgendaMobileService(App.UnitOfWork))
                    {
                        // Only hours and minutes are taken, so seconds are always saved as zero.
                        DateTime dataInicialMobile = new DateTime(DataInicial.Year, DataInicial.Month, DataInicial.Day, HoraInicial.Hours, HoraInicial.Minutes, 0);
                        DateTime dataFinalMobile = new DateTime(DataFinal.Year, DataFinal.Month, DataFinal.Day, HoraFinal.Hours, HoraFinal.Minutes, 0);

                        // Records whether either endpoint differs from the stored UTC value, which
                        // selects the navigation path below.
                        var dataalterada = false;

                        if (Compromisso.DataHoraInicial != FormatHelper.GetUtcDate(dataInicialMobile))
                        {
                            dataalterada = true;
                            Compromisso.DataHoraInicial = FormatHelper.GetUtcDate(dataInicialMobile);
                        }
                        if (Compromisso.DataHoraFinal != FormatHelper.GetUtcDate(dataFinalMobile))
                        {
                            dataalterada = true;
                            Compromisso.DataHoraFinal = FormatHelper.GetUtcDate(dataFinalMobile);
                        }
                        var compromissoSalvo = await servico.SalvarCompromisso(Compromisso);
                        // A null result is reported as having no connection, and the page stays
                        // open for another attempt.
                        if (compromissoSalvo == null)
                        {
                            UserDialogs.Instance.HideLoading();
                            await UserDialogs.Instance.AlertAsync(FormatHelper.GetString("SemInternet"));
                            return;
                        }
                        if (Novo)
                        {
                            // A new appointment opens the configuration page with true. The editor
                            // is then removed from the stack, so going back skips it.
                            PageFactory.GetPageAsNewInstance<AgendaConfigViewModel>().PushPage().SendActionToPageModel(v => v.Init(compromissoSalvo, true));
                            PageFactory.RemovePage(this.GetPage<AgendaEditViewModel>());
                        }
                        else if (dataalterada)
                        {
                            // Changed dates close the editor and reopen the configuration page
                            // with false.
                            await PageFactory.PopPageAsync();
                            PageFactory.GetPageAsNewInstance<AgendaConfigViewModel>().PushPage().SendActionToPageModel(v => v.Init(compromissoSalvo, false));
                        }
                        else
                        {
                            await PageFactory.PopPageAsync();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorHelper.TratarErro(this, "SalvarCommandCall", e);
            }
            finally
            {
                // Runs on every path, including the validation returns where no loading dialog was
                // shown, and after the explicit hide on a failed save.
                UserDialogs.Instance.HideLoading();
            }
        }
    }
}
