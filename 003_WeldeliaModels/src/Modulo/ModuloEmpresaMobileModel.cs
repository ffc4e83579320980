/*
 * Describes one module entry for the mobile side as both a data contract and a SQLite table row
 * keyed by ModuloId, with menu and tab flags and optional positions for each; ToString prints all
 * seven properties in declaration order.
 */
using System.Runtime.Serialization;
using SQLite.Net.Attributes;

namespace Weldelia.Models.Modulo
{
    [DataContract( Name = "ModuloEmpresaMobileModel" )]
    public class ModuloEmpresaMobileModel
    {
        /// <summary>
        /// Primary key of the local table, so it identifies the row on reads and updates.
        /// </summary>
        [PrimaryKey]
        [DataMember]
        public long ModuloId { get; set; }
        
        [DataMember]
        public string Modulo { get; set; }
        
        [DataMember]
        public bool Menu { get; set; }
        
        [DataMember]
        public int? OrdemMenu { get; set; }
        
        [DataMember]
        public bool Aba { get; set; }
        
        [DataMember]
        public int? OrdemAba { get; set; }
        
        [DataMember]
        public bool Apagado { get; set; }

        public override string ToString()
        {
            return string.Format( "ModuloEmpresaMobileModel: ModuloId: {0}, Modulo: {1}, Menu: {2}, OrdemMenu: {3}, Aba: {4}, OrdemAba: {5}, Apagado: {6}", ModuloId, Modulo, Menu, OrdemMenu, Aba, OrdemAba, Apagado );
        }
    }
}
