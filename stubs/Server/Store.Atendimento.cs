// Stand-in for the app's server: the support tickets of the users and the subjects they pick from.
using System.Collections.Generic;
using Newtonsoft.Json;
using Weldelia.Models.Atendimento;
using Weldelia.Models.Configuracao;

namespace Weldelia.Server
{
    /// <summary>A ticket as the server keeps it: the one the app sees, plus whose it is and why it was cancelled.</summary>
    public class Atendimento : AtendimentoModel
    {
        [JsonProperty]
        public long UsuarioId { get; set; }

        [JsonProperty]
        public long AssuntoId { get; set; }

        [JsonProperty]
        public string MotivoCancelamento { get; set; }
    }

    public partial class Store
    {
        public List<AtendimentoAssuntoModel> AtendimentoAssuntos { get; set; } = new List<AtendimentoAssuntoModel>();

        public List<Atendimento> Atendimentos { get; set; } = new List<Atendimento>();
    }
}
