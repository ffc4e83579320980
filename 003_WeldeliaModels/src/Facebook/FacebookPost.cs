/*
 * Content for one Facebook post: a TipoPost kind, text, optional image bytes and a link, each
 * marked for serialization.
 */
using System.Runtime.Serialization;

namespace Weldelia.Models.Facebook
{
    /// <summary>
    /// FacebookPost
    /// </summary>
    [DataContract]
    public class FacebookPost
    {
        [DataMember]
        public TipoPost Tipo { get; set; }

        [DataMember]
        public string Texto { get; set; }

        [DataMember]
        public byte[] Imagem { get; set; }

        [DataMember]
        public string Link { get; set; }
    }
}
