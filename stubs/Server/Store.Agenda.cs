// Stand-in for the app's server: the agenda's data (appointments, their guests and attachments, the
// categories from seed.agenda.json) and the attachments' files registered by Mensagem/EnviarAnexo.
using System.Collections.Generic;
using Weldelia.Models;
using Weldelia.Models.Agenda;

namespace Weldelia.Server
{
    /// <summary>
    /// A user's place in an appointment: the owner (confirmed from the start) or a guest, the
    /// answer, and the user's own reminder (not sent: the model's DataMembers only travel).
    /// </summary>
    public class Convidado : CompromissoUsuarioModel
    {
        public bool Notificar { get; set; }

        public int Periodo { get; set; }

        public TipoPeriodo TipoPeriodo { get; set; }
    }

    public partial class Store
    {
        public List<CompromissoCategoriaModel> CompromissoCategorias { get; set; } = new List<CompromissoCategoriaModel>();

        /// <summary>The appointments as their owner saved them; each user's Status lives in Convidados.</summary>
        public List<CompromissoModel> Compromissos { get; set; } = new List<CompromissoModel>();

        public List<Convidado> Convidados { get; set; } = new List<Convidado>();

        public List<CompromissoAnexoModel> CompromissoAnexos { get; set; } = new List<CompromissoAnexoModel>();
    }
}
