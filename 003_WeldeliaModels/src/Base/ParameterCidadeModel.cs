/*
 * Request body carrying a city name and an EstadoId.
 */
namespace Weldelia.Models.Base
{
    public class ParameterCidadeModel
    {
        public ParameterCidadeModel()
        {

        }

        public string Nome { get; set; }

        public long EstadoId { get; set; }
    }
}
