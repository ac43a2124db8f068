/*
 * Declares OnBack, a bool-returning back-press hook that a fragment can implement.
 */
namespace Jalvarex.Droid.Views
{
    public interface IBackFragment
    {
        bool OnBack();
    }
}
