/*
 * Gives each appointment attachment an icon chosen by attachment type, and loads the attachment
 * record through AnexoMobileService when it is not already set.
 */
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using Xamarin.Forms;
using Weldelia.Models;
using Weldelia.Models.Agenda;
using Weldelia.Mobile.MobileServices;

namespace Weldelia.Mobile.MobileModels
{
    public class CompromissoAnexoMobileModel : CompromissoAnexoModel
    {
        public ImageSource Image
        {
            get
            {
                // The lookup result is kept in Anexo, so later reads skip it; while it stays null,
                // each read queries again.
                if (Anexo == null)
                    Anexo = new AnexoMobileService(App.UnitOfWork).ObterAnexo(AnexoId);

                // An attachment that cannot be found, or whose type has no case below, gets the
                // generic "doc" icon.
                if (Anexo == null)
                    return ImageSource.FromFile("doc");

                switch (Anexo.TipoAnexo)
                {
                    case TipoAnexo.Imagem:
                        return ImageSource.FromFile("doc_image");
                    case TipoAnexo.Video:
                        return ImageSource.FromFile("doc_video");
                    case TipoAnexo.Pdf:
                        return ImageSource.FromFile("doc_pdf");
                    case TipoAnexo.Doc:
                        return ImageSource.FromFile("doc_doc");
                    case TipoAnexo.Xls:
                        return ImageSource.FromFile("doc_xls");
                    default:
                        return ImageSource.FromFile("doc");
                }
            }
        }
    }
}
