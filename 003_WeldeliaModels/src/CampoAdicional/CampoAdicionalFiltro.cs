/*
 * Describes one filter on an additional field: its id, its name, the chosen value with a
 * description, and the TipoFiltro applied.
 */
namespace Weldelia.Models.CampoAdicional
{
    public class CampoAdicionalFiltro
    {
        public long CampoAdicionalId { get; set; }
        public string CampoAdicionalNome { get; set; }
        public string CampoAdicionalValor { get; set; }
        public string CampoAdicionalValorDescricao { get; set; }
        public TipoFiltro TipoFiltro { get; set; }
    }


}
