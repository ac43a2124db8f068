/*
 * Declares short asynchronous feedback: a beep or a vibration.
 */
using System.Threading.Tasks;

namespace Jalvarex.Lib.Services
{
    public interface ISoundService
    {
        Task Beep();

        Task Vibrate();
    }
}
