/*
 * Extends QuizzModel with a read-only flag that is true whenever AnexoId holds a value.
 */
namespace Weldelia.Models.Quizz
{
    public partial class QuizzGridModel : QuizzModel
    {
        #region "Propriedades"
        public bool PossuiAnexo
        {
            get
            {
                return this.AnexoId.HasValue;
            }
        }
        #endregion
    }
}
