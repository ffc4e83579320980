// Stand-in for the app's server: the company's events, their comments and who attends them.
using System.Collections.Generic;
using Weldelia.Models.Evento;

namespace Weldelia.Server
{
    public partial class Store
    {
        /// <summary>The events; Confirmado and MeuStatus are filled per caller when listed.</summary>
        public List<EventoMobileModel> Eventos { get; set; } = new List<EventoMobileModel>();

        public List<EventoComentarioModel> EventoComentarios { get; set; } = new List<EventoComentarioModel>();

        /// <summary>Attendance: one row per event and user (Id = the user's id), Apagado = not attending.</summary>
        public List<EventoUsuarioModel> EventoUsuarios { get; set; } = new List<EventoUsuarioModel>();
    }
}
