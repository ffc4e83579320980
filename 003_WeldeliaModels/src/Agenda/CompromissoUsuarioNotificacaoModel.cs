namespace Weldelia.Models.Agenda
{
    /// <summary>
    /// A guest's answer to an appointment, as a notification carries it.
    /// </summary>
    public class CompromissoUsuarioNotificacaoModel
    {
        public long CompromissoId { get; set; }

        public long UsuarioId { get; set; }

        public string Nome { get; set; }

        public string Foto { get; set; }

        public StatusConfirmacaoCompromisso Status { get; set; }
    }
}
