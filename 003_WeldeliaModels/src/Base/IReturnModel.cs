namespace Weldelia.Models.Base
{
    /// <summary>
    /// Members every result envelope carries.
    /// </summary>
    public interface IReturnModel
    {
        bool IsError { get; set; }

        int ErrCode { get; set; }

        string Message { get; set; }
    }
}
