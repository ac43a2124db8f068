/*
 * Lists the entries of the home screen's settings menu, from password change to app sharing.
 */
namespace Jalvarex.ViewModels.Home
{
    public enum JalvarexSetting
    {
        ChangePassword,
        EcallInfo,
        ManageDevices,
        Contacts,
        Terms,
        UsageTerms,
        Confidentiality,
        ShareApp,

    }
}
