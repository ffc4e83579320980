/*
 * Receipt, read and deletion times for one group user entry identified by Id. The properties carry
 * DataMember marks, but the class itself has no DataContract attribute.
 */
using System;
using System.Runtime.Serialization;

namespace Weldelia.Models.Grupo
{
    /// <summary>
    /// GrupoUsuarioMobileModel
    /// </summary>
    public class GrupoUsuarioMobileModel
    {
        #region Fields
		[DataMember]
		public long Id { get; set; }

		[DataMember]
		public DateTime DataRecebimento { get; set; }

		[DataMember]
		public DateTime DataLeitura { get; set; }

		[DataMember]
		public DateTime DataExclusao { get; set; }
		#endregion
		#region Constructor
		/// <summary>
		/// Leaves every date at DateTime.MinValue until it is set.
		/// </summary>
		public GrupoUsuarioMobileModel()
        {
        }
		#endregion
	}
}
