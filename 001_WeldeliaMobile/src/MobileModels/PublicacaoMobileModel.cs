using Weldelia.Models.Publicacao;

namespace Weldelia.Mobile.MobileModels
{
    /// <summary>
    /// A publication of the feed as the app stores it; EnviadoPorPush marks one that arrived by a
    /// notification.
    /// </summary>
    public class PublicacaoMobileModel : PublicacaoModel
    {
        public bool EnviadoPorPush { get; set; }
    }
}
