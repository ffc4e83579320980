using System.Collections.Generic;
using DLToolkit.PageFactory;
using Xamarin.Forms;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices;

namespace Weldelia.Mobile.Views.ViewModels
{
    /// <summary>
    /// Detail screen for one appointment, holding the view, guests and, when the company allows it,
    /// attachments tabs.
    /// </summary>
    public class AgendaTabbedViewModel : BasePageModel
    {
        #region Construtor
        /// <summary>
        /// Construtor da classe.
        /// </summary>
        public AgendaTabbedViewModel()
        {
            Icone = "menu_agenda";
            Titulo = FormatHelper.GetString("Agenda");
            TabView = this.PageFactory.GetPageAsNewInstance<AgendaTabVisualizarViewModel>(true) as Page;
            TabConvidados = this.PageFactory.GetPageAsNewInstance<AgendaTabConvidadosViewModel>(true) as Page;
            // The attachments tab is always created so Init can send it the model, even when it is
            // not in Paginas.
            TabAnexo = this.PageFactory.GetPageAsNewInstance<AgendaTabAnexoViewModel>(true) as Page;
            // Blocks on the company lookup with .Result while the constructor runs; the tab list
            // depends on PermitirAnexoChat.
            var empresa = new EmpresaMobileService(App.UnitOfWork).Obter(false).Result;
            // The tab order is fixed: view, guests, then attachments when allowed.
            Paginas = empresa.PermitirAnexoChat ? new List<Page> { TabView, TabConvidados, TabAnexo } : new List<Page> { TabView, TabConvidados };
        }
        #endregion

        #region Propriedades
        /// <summary>
        /// Icone que sera mostrado na tela.
        /// </summary>
        public string Icone
        {
            get { return GetField<string>(); }
            set { SetField(value); }
        }

        /// <summary>
        /// Título das páginas.
        /// </summary>
        public string Titulo
        {
            get { return GetField<string>(); }
            set { SetField(value); }
        }

        /// <summary>
        /// Define a lista de páginas que deverão ser criadas.
        /// </summary>
        public IList<Page> Paginas
        {
            get { return GetField<IList<Page>>(); }
            set { SetField(value); }
        }

        /// <summary>
        /// Define a pagina de tela de visualização.
        /// </summary>
        public Page TabView
        {
            get { return GetField<Page>(); }
            set { SetField(value); }
        }

        /// <summary>
        /// Define a pagina da tab de convidados.
        /// </summary>
        public Page TabConvidados
        {
            get { return GetField<Page>(); }
            set { SetField(value); }
        }

        /// <summary>
        /// Define a pagina da tab de anexo.
        /// </summary>
        public Page TabAnexo
        {
            get { return GetField<Page>(); }
            set { SetField(value); }
        }

        /// <summary>
        /// Define o compromisso.
        /// </summary>
        public CompromissoMobileModel Compromisso
        {
            get { return GetField<CompromissoMobileModel>(); }
            set { SetField(value); }
        }
        #endregion

        #region Métodos
        /// <summary>
        /// Inicializa a tela e as tabs.
        /// </summary>
        /// <param name="model">model para passar as informações</param>
        public void Init(CompromissoMobileModel model)
        {
            // Each tab receives the same model; the guests tab gets false as its second argument.
            Compromisso = model;
            (TabView as IBasePage<AgendaTabVisualizarViewModel>).SendActionToPageModel<AgendaTabVisualizarViewModel>(v => v.Init(model));
            (TabConvidados as IBasePage<AgendaTabConvidadosViewModel>).SendActionToPageModel<AgendaTabConvidadosViewModel>(v => v.Init(model, false));
            (TabAnexo as IBasePage<AgendaTabAnexoViewModel>).SendActionToPageModel<AgendaTabAnexoViewModel>(v => v.Init(model));
        }
        #endregion
    }
}
