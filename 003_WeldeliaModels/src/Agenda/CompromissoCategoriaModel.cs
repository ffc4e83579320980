/*
 * Serializable and storable appointment category; Id is the SQLite primary key, and every property
 * is both serialized and a table column, read and written through BaseModel's GetField and
 * SetField.
 */
using System;
using System.Runtime.Serialization;
using DLToolkit.PageFactory;
using SQLite.Net.Attributes;

namespace Weldelia.Models.Agenda
{
    /// <summary>
    /// Appointment category; the colours are hex strings.
    /// </summary>
    [DataContract]
    public class CompromissoCategoriaModel : BaseModel
    {
        [DataMember, PrimaryKey]
        public long Id { get { return GetField<long>(); } set { SetField(value); } }

        [DataMember]
        public string Nome { get { return GetField<string>(); } set { SetField(value); } }

        /// <summary>
        /// CorFundo and CorTexto are kept as plain strings, and nothing here checks their format.
        /// </summary>
        [DataMember]
        public string CorFundo { get { return GetField<string>(); } set { SetField(value); } }

        [DataMember]
        public string CorTexto { get { return GetField<string>(); } set { SetField(value); } }

        [DataMember]
        public bool Sistema { get { return GetField<bool>(); } set { SetField(value); } }

        [DataMember]
        public bool Apagado { get { return GetField<bool>(); } set { SetField(value); } }

        [DataMember]
        public DateTime? DataAtualizacao { get { return GetField<DateTime?>(); } set { SetField(value); } }
    }
}
