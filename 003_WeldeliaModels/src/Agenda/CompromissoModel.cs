/*
 * Serializable and storable appointment: Id is the SQLite primary key, and every property is both
 * serialized and a table column, read and written through BaseModel's GetField and SetField.
 * Besides the title, place and time span, it carries the reminder settings, the user's answer, and
 * counts of invitees and attachments.
 */
using System;
using System.Runtime.Serialization;
using DLToolkit.PageFactory;
using SQLite.Net.Attributes;

namespace Weldelia.Models.Agenda
{
    /// <summary>
    /// Appointment; Status is the signed-in user's answer to it.
    /// </summary>
    [DataContract]
    public class CompromissoModel : BaseModel
    {
        [DataMember, PrimaryKey]
        public long Id { get { return GetField<long>(); } set { SetField(value); } }

        [DataMember]
        public long UsuarioId { get { return GetField<long>(); } set { SetField(value); } }

        /// <summary>The back office user who created it, when it was not a user of the app.</summary>
        [DataMember]
        public long UsuarioBackOfficeId { get { return GetField<long>(); } set { SetField(value); } }

        [DataMember]
        public long CompromissoCategoriaId { get { return GetField<long>(); } set { SetField(value); } }

        [DataMember]
        public string Titulo { get { return GetField<string>(); } set { SetField(value); } }

        [DataMember]
        public string Descricao { get { return GetField<string>(); } set { SetField(value); } }

        [DataMember]
        public string Local { get { return GetField<string>(); } set { SetField(value); } }

        /// <summary>
        /// Nothing here keeps DataHoraFinal after DataHoraInicial or fixes their time zone.
        /// </summary>
        [DataMember]
        public DateTime DataHoraInicial { get { return GetField<DateTime>(); } set { SetField(value); } }

        [DataMember]
        public DateTime DataHoraFinal { get { return GetField<DateTime>(); } set { SetField(value); } }

        /// <summary>
        /// These reminder fields share their names with the ones AgendaConfigViewModel edits on the
        /// mobile model.
        /// </summary>
        [DataMember]
        public bool Notificar { get { return GetField<bool>(); } set { SetField(value); } }

        [DataMember]
        public int Periodo { get { return GetField<int>(); } set { SetField(value); } }

        [DataMember]
        public TipoPeriodo TipoPeriodo { get { return GetField<TipoPeriodo>(); } set { SetField(value); } }

        [DataMember]
        public StatusConfirmacaoCompromisso Status { get { return GetField<StatusConfirmacaoCompromisso>(); } set { SetField(value); } }

        /// <summary>
        /// The totals are stored as received, and nothing here keeps the confirmed, pending and
        /// declined counts summing to TotalConvidados.
        /// </summary>
        [DataMember]
        public int TotalConvidados { get { return GetField<int>(); } set { SetField(value); } }

        [DataMember]
        public int TotalConfirmados { get { return GetField<int>(); } set { SetField(value); } }

        [DataMember]
        public int TotalPendentes { get { return GetField<int>(); } set { SetField(value); } }

        [DataMember]
        public int TotalRecusados { get { return GetField<int>(); } set { SetField(value); } }

        [DataMember]
        public int TotalAnexos { get { return GetField<int>(); } set { SetField(value); } }

        [DataMember]
        public bool Apagado { get { return GetField<bool>(); } set { SetField(value); } }

        [DataMember]
        public DateTime DataCriacao { get { return GetField<DateTime>(); } set { SetField(value); } }

        /// <summary>
        /// Unlike in the category and attachment models, this update time is not nullable, so it
        /// always holds a value.
        /// </summary>
        [DataMember]
        public DateTime DataAtualizacao { get { return GetField<DateTime>(); } set { SetField(value); } }
    }
}
