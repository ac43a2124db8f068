/*
 * Lists the states of the home screen's monitoring, from Unknown to AccidentDetected.
 */
namespace Jalvarex.Lib.Services
{
    public enum HomeState
    {
        Unknown,
        Disabled,
        Idle,
        Running,
        Paused,
        AccidentDetected,
    }
}
