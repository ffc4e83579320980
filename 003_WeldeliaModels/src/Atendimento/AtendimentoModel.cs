/*
 * Stores one record: an Id that SQLite.Net uses as primary key, an Assunto, a StatusAtendimento, a
 * required DataCriacao and a nullable DataAtualizacao, so a record may have no update time. Values
 * live in the inherited GetField and SetField storage, and every property is a serialized data
 * member.
 */
using System;
using System.Runtime.Serialization;
using DLToolkit.PageFactory;
using SQLite.Net.Attributes;

namespace Weldelia.Models.Atendimento
{
    /// <summary>
    /// Support ticket.
    /// </summary>
    [DataContract]
    public class AtendimentoModel : BaseModel
    {
        [DataMember, PrimaryKey]
        public long Id { get { return GetField<long>(); } set { SetField(value); } }

        [DataMember]
        public string Assunto { get { return GetField<string>(); } set { SetField(value); } }

        [DataMember]
        public StatusAtendimento Status { get { return GetField<StatusAtendimento>(); } set { SetField(value); } }

        [DataMember]
        public DateTime DataCriacao { get { return GetField<DateTime>(); } set { SetField(value); } }

        [DataMember]
        public DateTime? DataAtualizacao { get { return GetField<DateTime?>(); } set { SetField(value); } }
    }
}
