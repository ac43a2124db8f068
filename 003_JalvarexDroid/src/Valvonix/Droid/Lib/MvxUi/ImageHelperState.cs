/*
 * Lists three display states: default image, error image, or HTTP image shown.
 */
namespace Valvonix.Droid.Lib.MvxUi
{
    public enum ImageHelperState
    {
        DefaultShown, ErrorShown, HttpImageShown
    }
}
