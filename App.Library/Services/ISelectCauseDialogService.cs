/*
 * Abstraction for an asynchronous dialog that is given alarm text and yields a string result.
 */
using System.Threading.Tasks;

namespace App.Services
{
    public interface ISelectCauseDialogService
    {
        Task<string> ShowCauseRequestDialog(string alarmText);
    }
}
