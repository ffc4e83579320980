/*
 * Minimal Facebook user data: the user id, a name and an image Stream, each marked as a
 * DataMember.
 */
using System.Runtime.Serialization;
using System.IO;

namespace Weldelia.Models.Facebook
{
    /// <summary>
    /// FacebookUser
    /// </summary>
    [DataContract]
    public class FacebookUser
    {
        [DataMember]
        public string UserID { get; set; }

        [DataMember]
        public string Nome { get; set; }

        [DataMember]
        public Stream ImageStream { get; set; }
    }
}
