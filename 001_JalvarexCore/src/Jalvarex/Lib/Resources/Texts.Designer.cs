using System.Reflection;

namespace Jalvarex.Lib.Resources {
    public class Texts {
        static IResourceManager resourceManager;
        static System.Globalization.CultureInfo resourceCulture;

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture {
            set {
                resourceCulture = value;
            }
        }

        public static IResourceManager ResourceManager =>
            resourceManager ?? (resourceManager = new AgileResourceManager("Jalvarex.Lib.Resources.Texts", typeof(Texts).GetTypeInfo().Assembly));

        public static string GetResourceString(string key)
        {
            return ResourceManager.GetString(key, resourceCulture) ?? ResourceManager.GetString(key);
        }

        public static string Cancel {
            get {
                return GetResourceString("Cancel");
            }
        }
        
        public static string OK {
            get {
                return GetResourceString("OK");
            }
        }
        
        public static string SignInWithEmail_InvalidEmailBody {
            get {
                return GetResourceString("SignInWithEmail_InvalidEmailBody");
            }
        }
        
        public static string SignInWithEmail_InvalidPasswordBody {
            get {
                return GetResourceString("SignInWithEmail_InvalidPasswordBody");
            }
        }
        
        public static string SignInWithEmail_ResetPasswordConfirm {
            get {
                return GetResourceString("SignInWithEmail_ResetPasswordConfirm");
            }
        }
        
        public static string SignInWithEmail_ResetPasswordDone {
            get {
                return GetResourceString("SignInWithEmail_ResetPasswordDone");
            }
        }
        
        public static string SignIn_Subheadline {
            get {
                return GetResourceString("SignIn_Subheadline");
            }
        }
        
        public static string Validation_Phone_Invalid {
            get {
                return GetResourceString("Validation_Phone_Invalid");
            }
        }
        
        public static string Validation_Password_NotLongEnough {
            get {
                return GetResourceString("Validation_Password_NotLongEnough");
            }
        }
        
        public static string Validation_Email_CanNotHaveSpace {
            get {
                return GetResourceString("Validation_Email_CanNotHaveSpace");
            }
        }
        
        public static string Settings_Title {
            get {
                return GetResourceString("Settings_Title");
            }
        }
        
        public static string Settings_Password {
            get {
                return GetResourceString("Settings_Password");
            }
        }
        
        public static string Settings_Terms {
            get {
                return GetResourceString("Settings_Terms");
            }
        }
        
        public static string Settings_Confidentiality {
            get {
                return GetResourceString("Settings_Confidentiality");
            }
        }
        
        public static string SignupRecoverPassword_PasswordChanged {
            get {
                return GetResourceString("SignupRecoverPassword_PasswordChanged");
            }
        }
        
        public static string Contact_Delete {
            get {
                return GetResourceString("Contact_Delete");
            }
        }
        
        public static string ContactList_Title {
            get {
                return GetResourceString("ContactList_Title");
            }
        }
        
        public static string MedicalInfo_BloodGroup_Choose {
            get {
                return GetResourceString("MedicalInfo_BloodGroup_Choose");
            }
        }
        
        public static string MyInfo_Title {
            get {
                return GetResourceString("MyInfo_Title");
            }
        }
        
        public static string MyInfo_BirthDate {
            get {
                return GetResourceString("MyInfo_BirthDate");
            }
        }
        
        public static string MyInfo_SelectPhoto {
            get {
                return GetResourceString("MyInfo_SelectPhoto");
            }
        }
        
        public static string MyInfo_TakePhoto {
            get {
                return GetResourceString("MyInfo_TakePhoto");
            }
        }
        
        public static string MyInfo_Civility_Madam {
            get {
                return GetResourceString("MyInfo_Civility_Madam");
            }
        }
        
        public static string MyInfo_Civility_Mister {
            get {
                return GetResourceString("MyInfo_Civility_Mister");
            }
        }
        
        public static string Home_JalvarexStatus {
            get {
                return GetResourceString("Home_JalvarexStatus");
            }
        }
        
        public static string Home_PauseTrip {
            get {
                return GetResourceString("Home_PauseTrip");
            }
        }
        
        public static string Home_ResumeTrip {
            get {
                return GetResourceString("Home_ResumeTrip");
            }
        }
        
        public static string Home_Cto_CompleteYourProfile {
            get {
                return GetResourceString("Home_Cto_CompleteYourProfile");
            }
        }
        
        public static string Accident_Headline {
            get {
                return GetResourceString("Accident_Headline");
            }
        }
        
        public static string Accident_AlertConfirmed {
            get {
                return GetResourceString("Accident_AlertConfirmed");
            }
        }
        
        public static string Accident_TitleLine2 {
            get {
                return GetResourceString("Accident_TitleLine2");
            }
        }
        
        public static string Webview_ErrorTitle {
            get {
                return GetResourceString("Webview_ErrorTitle");
            }
        }
        
        public static string Webview_FailNavigation {
            get {
                return GetResourceString("Webview_FailNavigation");
            }
        }
        
        public static string Accident_NotifAlertDetectedTitle {
            get {
                return GetResourceString("Accident_NotifAlertDetectedTitle");
            }
        }
        
        public static string Accident_NotifAlertDetectedBody {
            get {
                return GetResourceString("Accident_NotifAlertDetectedBody");
            }
        }
        
        public static string Accident_NotifAlertConfirmedTitle {
            get {
                return GetResourceString("Accident_NotifAlertConfirmedTitle");
            }
        }
        
        public static string Accident_NotifAlertConfirmedBody {
            get {
                return GetResourceString("Accident_NotifAlertConfirmedBody");
            }
        }
        
        public static string ContactList_ContactLimitReached {
            get {
                return GetResourceString("ContactList_ContactLimitReached");
            }
        }

        public static string ShareAppContent {
            get {
                return GetResourceString("ShareAppContent");
            }
        }

        public static string ShareAppUrl {
            get {
                return GetResourceString("ShareAppUrl");
            }
        }

        public static string ShareAppEmailSubject {
            get {
                return GetResourceString("ShareAppEmailSubject");
            }
        }

        public static string Settings_ShareApp {
            get {
                return GetResourceString("Settings_ShareApp");
            }
        }

        public static string Home_RoadTrip_JalvarexDisconnected_NotifTitle {
            get {
                return GetResourceString("Home_RoadTrip_JalvarexDisconnected_NotifTitle");
            }
        }
        
        public static string Home_RoadTrip_JalvarexDisconnected_NotifBody {
            get {
                return GetResourceString("Home_RoadTrip_JalvarexDisconnected_NotifBody");
            }
        }
        
        public static string ManageJalvarex_Title {
            get {
                return GetResourceString("ManageJalvarex_Title");
            }
        }
        
        public static string ManageJalvarex_Forget {
            get {
                return GetResourceString("ManageJalvarex_Forget");
            }
        }
        
        public static string ManageJalvarex_Connect {
            get {
                return GetResourceString("ManageJalvarex_Connect");
            }
        }
        
        public static string ManageJalvarex_DontConnnect {
            get {
                return GetResourceString("ManageJalvarex_DontConnnect");
            }
        }
        
        public static string ManageJalvarex_NameHint {
            get {
                return GetResourceString("ManageJalvarex_NameHint");
            }
        }
        
        public static string ManageJalvarex_NewJalvarexText {
            get {
                return GetResourceString("ManageJalvarex_NewJalvarexText");
            }
        }
        
        public static string JalvarexService_BluetoothUnauthorized_OpenSettings {
            get {
                return GetResourceString("JalvarexService_BluetoothUnauthorized_OpenSettings");
            }
        }
        
        public static string JalvarexService_BluetoothUnauthorized_Title {
            get {
                return GetResourceString("JalvarexService_BluetoothUnauthorized_Title");
            }
        }
        
        public static string JalvarexService_BluetoothUnauthorized_Body {
            get {
                return GetResourceString("JalvarexService_BluetoothUnauthorized_Body");
            }
        }
        
        public static string JalvarexService_BluetoothDisabled_Body {
            get {
                return GetResourceString("JalvarexService_BluetoothDisabled_Body");
            }
        }
        
        public static string JalvarexService_BluetoothDisabled_Title {
            get {
                return GetResourceString("JalvarexService_BluetoothDisabled_Title");
            }
        }
        
        public static string JalvarexService_BluetoothDisabled_OpenSettings {
            get {
                return GetResourceString("JalvarexService_BluetoothDisabled_OpenSettings");
            }
        }
        
        public static string ManageJalvarex_Rename {
            get {
                return GetResourceString("ManageJalvarex_Rename");
            }
        }
        
        public static string ManageJalvarex_Disconnect {
            get {
                return GetResourceString("ManageJalvarex_Disconnect");
            }
        }
        
        public static string ManageJalvarex_RenameTitle {
            get {
                return GetResourceString("ManageJalvarex_RenameTitle");
            }
        }
        
        public static string SignIn_Subheadline2 {
            get {
                return GetResourceString("SignIn_Subheadline2");
            }
        }
        
        public static string SignIn_Subheadline3 {
            get {
                return GetResourceString("SignIn_Subheadline3");
            }
        }
        
        public static string ManageSubscription_Title {
            get {
                return GetResourceString("ManageSubscription_Title");
            }
        }
        
        public static string ManageSubscription_BodySubscribed {
            get {
                return GetResourceString("ManageSubscription_BodySubscribed");
            }
        }
        
        public static string ManageSubscription_BodyNotSubscribed {
            get {
                return GetResourceString("ManageSubscription_BodyNotSubscribed");
            }
        }
        
        public static string VehiculeTypeWheels {
            get {
                return GetResourceString("VehiculeTypeWheels");
            }
        }
        
        public static string SignInWithEmail_VehiculeTypeHint {
            get {
                return GetResourceString("SignInWithEmail_VehiculeTypeHint");
            }
        }
        
        public static string ConfirmSmsCode_InvalidCode {
            get {
                return GetResourceString("ConfirmSmsCode_InvalidCode");
            }
        }
        
        public static string SignUpWithEmail_PhoneRegionPickerTitle {
            get {
                return GetResourceString("SignUpWithEmail_PhoneRegionPickerTitle");
            }
        }
        
        public static string SignUpWithEmail_PhoneRegionPickerDone {
            get {
                return GetResourceString("SignUpWithEmail_PhoneRegionPickerDone");
            }
        }
        
        public static string Menu_Settings2 {
            get {
                return GetResourceString("Menu_Settings2");
            }
        }
        
        public static string Settings_UsageTerms {
            get {
                return GetResourceString("Settings_UsageTerms");
            }
        }
        
        public static string Settings_EcallLanguage {
            get {
                return GetResourceString("Settings_EcallLanguage");
            }
        }

        public static string Form_RequiredField {
            get {
                return GetResourceString("Form_RequiredField");
            }
        }

        public static string Form_PasswordsDifferent {
            get {
                return GetResourceString("Form_PasswordsDifferent");
            }
        }

        public static string ApiServer_Timeout {
            get {
                return GetResourceString("ApiServer_Timeout");
            }
        }

        public static string ApiServer_InternalServerError {
            get {
                return GetResourceString("ApiServer_InternalServerError");
            }
        }

        public static string ApiServer_GenericError {
            get {
                return GetResourceString("ApiServer_GenericError");
            }
        }

        public static string BloodGroup_Delete {
            get {
                return GetResourceString("BloodGroup_Delete");
            }
        }
        
        public static string Validation_Email_Invalid {
            get {
                return GetResourceString("Validation_Email_Invalid");
            }
        }
        
        public static string MyInfo_ChooseCountry {
            get {
                return GetResourceString("MyInfo_ChooseCountry");
            }
        }
        
        public static string Settings_ChooseEcallLanguage {
            get {
                return GetResourceString("Settings_ChooseEcallLanguage");
            }
        }
        
        public static string EcallInfo_Title {
            get {
                return GetResourceString("EcallInfo_Title");
            }
        }
        
        public static string Home_Cto_EnableEcall {
            get {
                return GetResourceString("Home_Cto_EnableEcall");
            }
        }
        
        public static string MyInfo_FormHasErrors {
            get {
                return GetResourceString("MyInfo_FormHasErrors");
            }
        }
        
        public static string MyInfo_FormFix {
            get {
                return GetResourceString("MyInfo_FormFix");
            }
        }
        
        public static string MyInfo_FormDontFix {
            get {
                return GetResourceString("MyInfo_FormDontFix");
            }
        }

        public static string ChangePassword_NotUsingPassword {
            get {
                return GetResourceString("ChangePassword_NotUsingPassword");
            }
        }
        
        public static string ChangePassword_Title {
            get {
                return GetResourceString("ChangePassword_Title");
            }
        }
        
        public static string Relationship_Father {
            get {
                return GetResourceString("Relationship_Father");
            }
        }
        
        public static string Relationship_Mother {
            get {
                return GetResourceString("Relationship_Mother");
            }
        }
        
        public static string Relationship_Sister {
            get {
                return GetResourceString("Relationship_Sister");
            }
        }
        
        public static string Relationship_Brother {
            get {
                return GetResourceString("Relationship_Brother");
            }
        }
        
        public static string Relationship_Other {
            get {
                return GetResourceString("Relationship_Other");
            }
        }
        
        public static string CloseAndLooseChanges {
            get {
                return GetResourceString("CloseAndLooseChanges");
            }
        }
        
        public static string SaveFailed {
            get {
                return GetResourceString("SaveFailed");
            }
        }
        
        public static string Home_Cto_AuthorizeGeoloc {
            get {
                return GetResourceString("Home_Cto_AuthorizeGeoloc");
            }
        }
        
        public static string ManageJalvarex_RenameHeadline {
            get {
                return GetResourceString("ManageJalvarex_RenameHeadline");
            }
        }
        
        public static string Accident_Confirmed_TitleLine2 {
            get {
                return GetResourceString("Accident_Confirmed_TitleLine2");
            }
        }

        public static string Form_FieldTooLong {
            get {
                return GetResourceString("Form_FieldTooLong");
            }
        }

        public static string ManageJalvarex_DeviceInfos {
            get {
                return GetResourceString("ManageJalvarex_DeviceInfos");
            }
        }

        public static string FirmwareUpgrade_UpgradeAvailable {
            get {
                return GetResourceString("FirmwareUpgrade_UpgradeAvailable");
            }
        }

        public static string FirmwareUpgrade_PreparingUpgrade {
            get {
                return GetResourceString("FirmwareUpgrade_PreparingUpgrade");
            }
        }

        public static string FirmwareUpgrade_WaitTitle {
            get {
                return GetResourceString("FirmwareUpgrade_WaitTitle");
            }
        }

        public static string FirmwareUpgrade_UpgradeSucceeded {
            get {
                return GetResourceString("FirmwareUpgrade_UpgradeSucceeded");
            }
        }

        public static string FirmwareUpgrade_UpgradeSucceededTitle {
            get {
                return GetResourceString("FirmwareUpgrade_UpgradeSucceededTitle");
            }
        }

        public static string FirmwareUpgrade_UpgradeFailedTitle {
            get {
                return GetResourceString("FirmwareUpgrade_UpgradeFailedTitle");
            }
        }

        public static string FirmwareUpgrade_UpgradeFailed {
            get {
                return GetResourceString("FirmwareUpgrade_UpgradeFailed");
            }
        }

        public static string FirmwareUpgrade_Upgrading {
            get {
                return GetResourceString("FirmwareUpgrade_Upgrading");
            }
        }

        public static string FirmwareUpgrade_FailedDfuTimedOut {
            get {
                return GetResourceString("FirmwareUpgrade_FailedDfuTimedOut");
            }
        }

        public static string FirmwareUpgrade_FailedDfuSwitchFailed {
            get {
                return GetResourceString("FirmwareUpgrade_FailedDfuSwitchFailed");
            }
        }

        public static string SignUpWithEmail_AcceptUsageConditions {
            get {
                return GetResourceString("SignUpWithEmail_AcceptUsageConditions");
            }
        }

        public static string SignUpWithEmail_ReadUsageConditions {
            get {
                return GetResourceString("SignUpWithEmail_ReadUsageConditions");
            }
        }

        public static string Webview_LeaveAppTitle {
            get {
                return GetResourceString("Webview_LeaveAppTitle");
            }
        }

        public static string Webview_LeaveAppBody {
            get {
                return GetResourceString("Webview_LeaveAppBody");
            }
        }

        public static string ContactList_AddContact {
            get {
                return GetResourceString("ContactList_AddContact");
            }
        }

        public static string SignIn_SessionExpired_Body {
            get {
                return GetResourceString("SignIn_SessionExpired_Body");
            }
        }

        public static string SignIn_SessionExpired_Title {
            get {
                return GetResourceString("SignIn_SessionExpired_Title");
            }
        }

        public static string Home_ConfirmStopTripAndQuitApp {
            get {
                return GetResourceString("Home_ConfirmStopTripAndQuitApp");
            }
        }

        public static string Home_TripRunningNotificationTitle {
            get {
                return GetResourceString("Home_TripRunningNotificationTitle");
            }
        }

        public static string Home_TripRunningNotificationContent {
            get {
                return GetResourceString("Home_TripRunningNotificationContent");
            }
        }

        public static string App_UpdateRequired_Body {
            get {
                return GetResourceString("App_UpdateRequired_Body");
            }
        }

        public static string App_UpdateRequired_Title {
            get {
                return GetResourceString("App_UpdateRequired_Title");
            }
        }

        public static string Home_Cto_Geolocating {
            get {
                return GetResourceString("Home_Cto_Geolocating");
            }
        }

        public static string SignIn_FacebookEmailRequired {
            get {
                return GetResourceString("SignIn_FacebookEmailRequired");
            }
        }
        
        public static string Accident_Headline_NotSubscribed {
            get {
                return GetResourceString("Accident_Headline_NotSubscribed");
            }
        }
        
        public static string Accident_AlertConfirmed_NotSubscribed {
            get {
                return GetResourceString("Accident_AlertConfirmed_NotSubscribed");
            }
        }
        
        public static string Accident_NotifAlertConfirmedBody_NotSubscribed {
            get {
                return GetResourceString("Accident_NotifAlertConfirmedBody_NotSubscribed");
            }
        }
        
        public static string JalvarexService_CheckingFirwareVersion {
            get {
                return GetResourceString("JalvarexService_CheckingFirwareVersion");
            }
        }
        
        public static string Validation_Plate_Invalid {
            get {
                return GetResourceString("Validation_Plate_Invalid");
            }
        }
        
        public static string Accident_CallEmergencyPhone {
            get {
                return GetResourceString("Accident_CallEmergencyPhone");
            }
        }
       
        public static string Home_Cto_BatteryLow {
            get {
                return GetResourceString("Home_Cto_BatteryLow");
            }
        }
        
        public static string ConfirmSmsCode_Expired {
            get {
                return GetResourceString("ConfirmSmsCode_Expired");
            }
        }
        
        public static string Home_Cto_EnterPhoneToActivateSubscription {
            get {
                return GetResourceString("Home_Cto_EnterPhoneToActivateSubscription");
            }
        }
        
        public static string Home_Cto_ConfirmPhoneToActivateSubscription {
            get {
                return GetResourceString("Home_Cto_ConfirmPhoneToActivateSubscription");
            }
        }
        
        public static string FirmwareUpgrade_InvalidVersion {
            get {
                return GetResourceString("FirmwareUpgrade_InvalidVersion");
            }
        }
    }
}
