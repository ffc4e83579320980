/*
 * Serializable and storable record linking an attachment to an appointment and a user: DataMember
 * marks what is serialized, and Id is the SQLite primary key.
 */
using System;
using System.Runtime.Serialization;
using DLToolkit.PageFactory;
using SQLite.Net.Attributes;

namespace Weldelia.Models.Agenda
{
    /// <summary>
    /// File attached to an appointment; the file itself is the AnexoModel.
    /// </summary>
    [DataContract]
    public class CompromissoAnexoModel : BaseModel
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
        public long? AnexoId { get { return GetField<long?>(); } set { SetField(value); } }

        /// <summary>
        /// Serialized along with the rest but not a column of the local table, so a row read from
        /// the database has Anexo null while AnexoId still holds the link.
        /// </summary>
        [DataMember, Ignore]
        public AnexoModel Anexo { get { return GetField<AnexoModel>(); } set { SetField(value); } }

        [DataMember]
        public bool Apagado { get { return GetField<bool>(); } set { SetField(value); } }

        [DataMember]
        public DateTime? DataAtualizacao { get { return GetField<DateTime?>(); } set { SetField(value); } }
    }
}
