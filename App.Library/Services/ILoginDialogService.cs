/*
 * Abstraction for showing a login dialog asynchronously, which yields a bool result when the task
 * completes.
 */
using System.Threading.Tasks;

namespace App.Services
{
    public interface ILoginDialogService
    {
        Task<bool> ShowLoginDialog();
    }
}
