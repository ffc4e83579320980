/*
 * Holds a device push token with an integer operating-system code, both exposed as data-contract
 * members for serialization.
 */
using System.Runtime.Serialization;

namespace Weldelia.Models.Notificacao
{
    /// <summary>
    /// TokenPush do celular.  
    /// </summary>
    [DataContract( Name = "DeviceNotificationModel" )]
    public class DeviceNotificationModel
    {
        [DataMember]
        public string DeviceToken { get; set; }

        [DataMember]
        public int DeviceOS { get; set; }
    }
}
