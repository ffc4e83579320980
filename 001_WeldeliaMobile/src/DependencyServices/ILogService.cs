/*
 * Declares debug and error logging, each taking a tag and a message.
 */
namespace Weldelia.Mobile.DependencyServices
{
    public interface ILogService
    {
        void Debug(string tag, string msg);
        void Error(string tag, string msg);
    }
}
