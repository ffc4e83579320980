/*
 * Carries a Latitude and Longitude pair as doubles for serialization. Both read 0 when unset,
 * which is itself a valid coordinate.
 */
namespace Weldelia.Models.Usuario
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public partial class AlterarLocalizacaoModel
    {
        #region "Atributos"
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Latitude { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Longitude { get; set; }
        #endregion
    }
}
