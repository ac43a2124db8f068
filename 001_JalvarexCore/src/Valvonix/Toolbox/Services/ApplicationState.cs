/*
 * Lists application lifecycle states; Active has the same value as Activation.
 */
namespace Valvonix.Toolbox.Services
{
    public enum ApplicationState
    {
        Deactivation,
        Background,
        Activation,
        Foreground,
        Active = Activation,
    }
}
