/*
 * Stores one row linking a CompromissoId to a UsuarioId, with the display values Nome and Foto, a
 * StatusConfirmacaoCompromisso, an Apagado flag and an optional DataAtualizacao. Each property
 * keeps its value through the inherited GetField and SetField rather than a field of its own.
 * DataMember marks all eight properties for data-contract serialization, and SQLite.Net takes Id
 * as the table's primary key.
 */
using System;
using System.Runtime.Serialization;
using DLToolkit.PageFactory;
using SQLite.Net.Attributes;

namespace Weldelia.Models.Agenda
{
    /// <summary>
    /// A guest of an appointment and the guest's answer.
    /// </summary>
    [DataContract]
    public class CompromissoUsuarioModel : BaseModel
    {
        [DataMember, PrimaryKey]
        public long Id { get { return GetField<long>(); } set { SetField(value); } }

        [DataMember]
        public long CompromissoId { get { return GetField<long>(); } set { SetField(value); } }

        [DataMember]
        public long UsuarioId { get { return GetField<long>(); } set { SetField(value); } }

        [DataMember]
        public string Nome { get { return GetField<string>(); } set { SetField(value); } }

        [DataMember]
        public string Foto { get { return GetField<string>(); } set { SetField(value); } }

        [DataMember]
        public StatusConfirmacaoCompromisso Status { get { return GetField<StatusConfirmacaoCompromisso>(); } set { SetField(value); } }

        [DataMember]
        public bool Apagado { get { return GetField<bool>(); } set { SetField(value); } }

        [DataMember]
        public DateTime? DataAtualizacao { get { return GetField<DateTime?>(); } set { SetField(value); } }
    }
}
