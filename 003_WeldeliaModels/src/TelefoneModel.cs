/*
 * Holds one phone number: its TipoTelefone, DDD text and number text.
 */
namespace Weldelia.Models
{
    public class TelefoneModel
    {
        public TipoTelefone Tipo { get; set; }

        public string DDD { get; set; }

        public string Telefone { get; set; }
    }
}
