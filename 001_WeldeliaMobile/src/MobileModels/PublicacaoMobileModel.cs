using Weldelia.Models.Publicacao;

namespace Weldelia.Mobile.MobileModels
{
    /// <summary>
    /// A publication of the feed as the app stores it.
    /// </summary>
    public class PublicacaoMobileModel : PublicacaoModel
    {
    }
}
