/*
 * Declares a contract that lets callers ask whether a service currently holds an authenticated
 * state.
 */
namespace Jalvarex
{
    public interface IAuthenticatedService
    {
        bool IsAuthenticated { get; }
    }
}
