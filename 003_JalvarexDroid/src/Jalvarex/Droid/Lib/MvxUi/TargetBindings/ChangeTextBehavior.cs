/*
 * Names four text-change choices: Keep, Out, In and OutIn.
 */
namespace Jalvarex.Droid.Lib.MvxUi.TargetBindings
{
    public enum ChangeTextBehavior
    {
        Keep,
        Out,
        In,
        OutIn
    }
}
