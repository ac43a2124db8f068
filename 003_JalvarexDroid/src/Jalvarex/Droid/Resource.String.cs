#pragma warning disable 1591

namespace Jalvarex.Droid
{
	public partial class Resource
	{
		
		/// <summary>
		/// Holds one int constant per string resource. Each comment gives the same value in hex,
		/// where the layout is the standard Android package/type/entry form. For example,
		/// 0x7f0800cb splits into package byte 0x7f, type byte 0x08 and entry 0x00cb (203), and
		/// 0x7f080000 + 203 = 2131231923 - 1000, that is 2131230923, the decimal value on the next
		/// line. Every constant here shares the 0x7f08 prefix, so the low 16 bits alone tell the
		/// entries apart. Each value must match the packaged resource table. Two names with the
		/// same value would look up the same text, and a value with no matching entry fails at
		/// lookup time instead of at build. Because the package byte is 0x7f, every value stays
		/// below int.MaxValue (2147483647), so the values fit in a signed int and are all positive.
		/// Inside Resource and its nested types, the bare name String means this class and not
		/// System.String. Code there that needs the system type must use the string keyword or a
		/// qualified name.
		/// </summary>
		public class String
		{
			
			// aapt resource value: 0x7f0800cb
			public const int Accident_AlertConfirmed = 2131230923;
			
			// aapt resource value: 0x7f080148
			public const int Accident_AlertConfirmed_NotSubscribed = 2131231048;
			
			// aapt resource value: 0x7f08014e
			public const int Accident_CallEmergencyPhone = 2131231054;
			
			// aapt resource value: 0x7f0800cc
			public const int Accident_Confirm = 2131230924;
			
			// aapt resource value: 0x7f080125
			public const int Accident_Confirmed_TitleLine2 = 2131231013;
			
			// aapt resource value: 0x7f0800cd
			public const int Accident_End = 2131230925;
			
			// aapt resource value: 0x7f0800ca
			public const int Accident_Headline = 2131230922;
			
			// aapt resource value: 0x7f080147
			public const int Accident_Headline_NotSubscribed = 2131231047;
			
			// aapt resource value: 0x7f0800db
			public const int Accident_NotifAlertConfirmedBody = 2131230939;
			
			// aapt resource value: 0x7f080149
			public const int Accident_NotifAlertConfirmedBody_NotSubscribed = 2131231049;
			
			// aapt resource value: 0x7f0800da
			public const int Accident_NotifAlertConfirmedTitle = 2131230938;
			
			// aapt resource value: 0x7f0800d9
			public const int Accident_NotifAlertDetectedBody = 2131230937;
			
			// aapt resource value: 0x7f0800d8
			public const int Accident_NotifAlertDetectedTitle = 2131230936;
			
			// aapt resource value: 0x7f0800d4
			public const int Accident_TitleLine1 = 2131230932;
			
			// aapt resource value: 0x7f0800d5
			public const int Accident_TitleLine2 = 2131230933;
			
			// aapt resource value: 0x7f08010c
			public const int ApiServer_GenericError = 2131230988;
			
			// aapt resource value: 0x7f08010b
			public const int ApiServer_InternalServerError = 2131230987;
			
			// aapt resource value: 0x7f08010a
			public const int ApiServer_Timeout = 2131230986;
			
			// aapt resource value: 0x7f080143
			public const int App_UpdateRequired_Body = 2131231043;
			
			// aapt resource value: 0x7f080144
			public const int App_UpdateRequired_Title = 2131231044;
			
			// aapt resource value: 0x7f08010d
			public const int BloodGroup_Delete = 2131230989;
			
			// aapt resource value: 0x7f080070
			public const int Cancel = 2131230832;
			
			// aapt resource value: 0x7f080118
			public const int ChangePassword_CurrentPasswordHint = 2131231000;
			
			// aapt resource value: 0x7f080119
			public const int ChangePassword_NotUsingPassword = 2131231001;
			
			// aapt resource value: 0x7f08011a
			public const int ChangePassword_Title = 2131231002;
			
			// aapt resource value: 0x7f080120
			public const int CloseAndLooseChanges = 2131231008;
			
			// aapt resource value: 0x7f080101
			public const int ConfirmSmsCode_CodeHint = 2131230977;
			
			// aapt resource value: 0x7f080151
			public const int ConfirmSmsCode_Expired = 2131231057;
			
			// aapt resource value: 0x7f080102
			public const int ConfirmSmsCode_Headline = 2131230978;
			
			// aapt resource value: 0x7f0800ff
			public const int ConfirmSmsCode_InvalidCode = 2131230975;
			
			// aapt resource value: 0x7f080100
			public const int ConfirmSmsCode_Skip = 2131230976;
			
			// aapt resource value: 0x7f08009d
			public const int ContactListEmpty_Headline = 2131230877;
			
			// aapt resource value: 0x7f08009e
			public const int ContactListEmpty_Subheadline = 2131230878;
			
			// aapt resource value: 0x7f08013d
			public const int ContactList_AddContact = 2131231037;
			
			// aapt resource value: 0x7f0800dc
			public const int ContactList_ContactLimitReached = 2131230940;
			
			// aapt resource value: 0x7f08014f
			public const int ContactList_DisplayName = 2131231055;
			
			// aapt resource value: 0x7f080126
			public const int ContactList_HelpText = 2131231014;
			
			// aapt resource value: 0x7f08009c
			public const int ContactList_Title = 2131230876;
			
			// aapt resource value: 0x7f080154
			public const int ContactPicker_SearchHint = 2131231060;
			
			// aapt resource value: 0x7f08009b
			public const int Contact_Delete = 2131230875;
			
			// aapt resource value: 0x7f08009a
			public const int Contact_NotifyAccident = 2131230874;
			
			// aapt resource value: 0x7f080099
			public const int Contact_ShareLocation = 2131230873;
			
			// aapt resource value: 0x7f0800ef
			public const int JalvarexService_BluetoothDisabled_Body = 2131230959;
			
			// aapt resource value: 0x7f0800f1
			public const int JalvarexService_BluetoothDisabled_OpenSettings = 2131230961;
			
			// aapt resource value: 0x7f0800f0
			public const int JalvarexService_BluetoothDisabled_Title = 2131230960;
			
			// aapt resource value: 0x7f0800ee
			public const int JalvarexService_BluetoothUnauthorized_Body = 2131230958;
			
			// aapt resource value: 0x7f0800ec
			public const int JalvarexService_BluetoothUnauthorized_OpenSettings = 2131230956;
			
			// aapt resource value: 0x7f0800ed
			public const int JalvarexService_BluetoothUnauthorized_Title = 2131230957;
			
			// aapt resource value: 0x7f08014a
			public const int JalvarexService_CheckingFirwareVersion = 2131231050;
			
			// aapt resource value: 0x7f080113
			public const int EcallInfo_EnableEcallTitle = 2131230995;
			
			// aapt resource value: 0x7f080112
			public const int EcallInfo_LanguageTitle = 2131230994;
			
			// aapt resource value: 0x7f080111
			public const int EcallInfo_Title = 2131230993;
			
			// aapt resource value: 0x7f080138
			public const int FirmwareUpgrade_FailedDfuSwitchFailed = 2131231032;
			
			// aapt resource value: 0x7f080137
			public const int FirmwareUpgrade_FailedDfuTimedOut = 2131231031;
			
			// aapt resource value: 0x7f080155
			public const int FirmwareUpgrade_InvalidVersion = 2131231061;
			
			// aapt resource value: 0x7f080130
			public const int FirmwareUpgrade_PreparingUpgrade = 2131231024;
			
			// aapt resource value: 0x7f08012f
			public const int FirmwareUpgrade_UpgradeAvailable = 2131231023;
			
			// aapt resource value: 0x7f080135
			public const int FirmwareUpgrade_UpgradeFailed = 2131231029;
			
			// aapt resource value: 0x7f080134
			public const int FirmwareUpgrade_UpgradeFailedTitle = 2131231028;
			
			// aapt resource value: 0x7f080132
			public const int FirmwareUpgrade_UpgradeSucceeded = 2131231026;
			
			// aapt resource value: 0x7f080133
			public const int FirmwareUpgrade_UpgradeSucceededTitle = 2131231027;
			
			// aapt resource value: 0x7f080136
			public const int FirmwareUpgrade_Upgrading = 2131231030;
			
			// aapt resource value: 0x7f080131
			public const int FirmwareUpgrade_WaitTitle = 2131231025;
			
			// aapt resource value: 0x7f080156
			public const int FontName0 = 2131231062;
			
			// aapt resource value: 0x7f080157
			public const int FontName1 = 2131231063;
			
			// aapt resource value: 0x7f080158
			public const int FontName2 = 2131231064;
			
			// aapt resource value: 0x7f080159
			public const int FontName3 = 2131231065;
			
			// aapt resource value: 0x7f080127
			public const int Form_FieldTooLong = 2131231015;
			
			// aapt resource value: 0x7f080109
			public const int Form_PasswordsDifferent = 2131230985;
			
			// aapt resource value: 0x7f080108
			public const int Form_RequiredField = 2131230984;
			
			// aapt resource value: 0x7f080140
			public const int Home_ConfirmStopTripAndQuitApp = 2131231040;
			
			// aapt resource value: 0x7f0800b7
			public const int Home_JalvarexIsConnectedBody = 2131230903;
			
			// aapt resource value: 0x7f0800d0
			public const int Home_JalvarexLight_Blink = 2131230928;
			
			// aapt resource value: 0x7f0800ce
			public const int Home_JalvarexLight_Normal = 2131230926;
			
			// aapt resource value: 0x7f0800cf
			public const int Home_JalvarexLight_On = 2131230927;
			
			// aapt resource value: 0x7f0800d1
			public const int Home_JalvarexLight_Unknown = 2131230929;
			
			// aapt resource value: 0x7f0800b6
			public const int Home_JalvarexStatus = 2131230902;
			
			// aapt resource value: 0x7f080123
			public const int Home_Cto_AuthorizeGeoloc = 2131231011;
			
			// aapt resource value: 0x7f080150
			public const int Home_Cto_BatteryLow = 2131231056;
			
			// aapt resource value: 0x7f0800bf
			public const int Home_Cto_CompleteYourProfile = 2131230911;
			
			// aapt resource value: 0x7f080153
			public const int Home_Cto_ConfirmPhoneToActivateSubscription = 2131231059;
			
			// aapt resource value: 0x7f080114
			public const int Home_Cto_EnableEcall = 2131230996;
			
			// aapt resource value: 0x7f080152
			public const int Home_Cto_EnterPhoneToActivateSubscription = 2131231058;
			
			// aapt resource value: 0x7f080145
			public const int Home_Cto_Geolocating = 2131231045;
			
			// aapt resource value: 0x7f08012e
			public const int Home_MapSwitch = 2131231022;
			
			// aapt resource value: 0x7f0800d2
			public const int Home_NoDevice_Headline = 2131230930;
			
			// aapt resource value: 0x7f0800d3
			public const int Home_NoDevice_Subhead = 2131230931;
			
			// aapt resource value: 0x7f0800bc
			public const int Home_PauseTrip = 2131230908;
			
			// aapt resource value: 0x7f0800be
			public const int Home_ResumeTrip = 2131230910;
			
			// aapt resource value: 0x7f0800ba
			public const int Home_RoadTrip_AverageSpeed = 2131230906;
			
			// aapt resource value: 0x7f0800e2
			public const int Home_RoadTrip_JalvarexDisconnected_NotifBody = 2131230946;
			
			// aapt resource value: 0x7f0800e1
			public const int Home_RoadTrip_JalvarexDisconnected_NotifTitle = 2131230945;
			
			// aapt resource value: 0x7f0800b8
			public const int Home_RoadTrip_Distance = 2131230904;
			
			// aapt resource value: 0x7f0800b9
			public const int Home_RoadTrip_Time = 2131230905;
			
			// aapt resource value: 0x7f0800bb
			public const int Home_StartTrip = 2131230907;
			
			// aapt resource value: 0x7f0800bd
			public const int Home_StopTrip = 2131230909;
			
			// aapt resource value: 0x7f080142
			public const int Home_TripRunningNotificationContent = 2131231042;
			
			// aapt resource value: 0x7f080141
			public const int Home_TripRunningNotificationTitle = 2131231041;
			
			// aapt resource value: 0x7f0800e7
			public const int ManageJalvarex_Connect = 2131230951;
			
			// aapt resource value: 0x7f08012d
			public const int ManageJalvarex_DeviceInfos = 2131231021;
			
			// aapt resource value: 0x7f0800f3
			public const int ManageJalvarex_Disconnect = 2131230963;
			
			// aapt resource value: 0x7f0800e8
			public const int ManageJalvarex_DontConnnect = 2131230952;
			
			// aapt resource value: 0x7f0800e6
			public const int ManageJalvarex_Forget = 2131230950;
			
			// aapt resource value: 0x7f0800e9
			public const int ManageJalvarex_NameHint = 2131230953;
			
			// aapt resource value: 0x7f0800ea
			public const int ManageJalvarex_NewJalvarexDiscovered = 2131230954;
			
			// aapt resource value: 0x7f0800eb
			public const int ManageJalvarex_NewJalvarexText = 2131230955;
			
			// aapt resource value: 0x7f0800f2
			public const int ManageJalvarex_Rename = 2131230962;
			
			// aapt resource value: 0x7f080124
			public const int ManageJalvarex_RenameHeadline = 2131231012;
			
			// aapt resource value: 0x7f0800f4
			public const int ManageJalvarex_RenameTitle = 2131230964;
			
			// aapt resource value: 0x7f0800e5
			public const int ManageJalvarex_Title = 2131230949;
			
			// aapt resource value: 0x7f0800fb
			public const int ManageSubscription_BodyNotSubscribed = 2131230971;
			
			// aapt resource value: 0x7f0800fa
			public const int ManageSubscription_BodySubscribed = 2131230970;
			
			// aapt resource value: 0x7f0800f9
			public const int ManageSubscription_OpenWebsite = 2131230969;
			
			// aapt resource value: 0x7f0800f8
			public const int ManageSubscription_Title = 2131230968;
			
			// aapt resource value: 0x7f0800a6
			public const int MedicalInfo_BloodGroup_Choose = 2131230886;
			
			// aapt resource value: 0x7f0800a3
			public const int MedicalInfo_BloodType = 2131230883;
			
			// aapt resource value: 0x7f0800f7
			public const int MedicalInfo_Disclaimer = 2131230967;
			
			// aapt resource value: 0x7f0800a4
			public const int MedicalInfo_OtherInfos = 2131230884;
			
			// aapt resource value: 0x7f0800a5
			public const int MedicalInfo_OtherInfosHint = 2131230885;
			
			// aapt resource value: 0x7f0800a7
			public const int MedicalInfo_Title = 2131230887;
			
			// aapt resource value: 0x7f0800a2
			public const int Menu_Logout = 2131230882;
			
			// aapt resource value: 0x7f08009f
			public const int Menu_MyInfo = 2131230879;
			
			// aapt resource value: 0x7f0800a1
			public const int Menu_Settings = 2131230881;
			
			// aapt resource value: 0x7f080105
			public const int Menu_Settings2 = 2131230981;
			
			// aapt resource value: 0x7f08014c
			public const int Menu_ShutdownDevice = 2131231052;
			
			// aapt resource value: 0x7f080094
			public const int Menu_Subscription = 2131230868;
			
			// aapt resource value: 0x7f080128
			public const int MyInfoView_VehiculeBrandHint = 2131231016;
			
			// aapt resource value: 0x7f080129
			public const int MyInfoView_VehiculeModelHint = 2131231017;
			
			// aapt resource value: 0x7f0800e3
			public const int MyInfo_AddPicture = 2131230947;
			
			// aapt resource value: 0x7f0800ac
			public const int MyInfo_Address1 = 2131230892;
			
			// aapt resource value: 0x7f0800ad
			public const int MyInfo_Address2 = 2131230893;
			
			// aapt resource value: 0x7f0800ab
			public const int MyInfo_BirthDate = 2131230891;
			
			// aapt resource value: 0x7f08010f
			public const int MyInfo_ChooseCountry = 2131230991;
			
			// aapt resource value: 0x7f0800a9
			public const int MyInfo_Civility = 2131230889;
			
			// aapt resource value: 0x7f0800b4
			public const int MyInfo_Civility_Madam = 2131230900;
			
			// aapt resource value: 0x7f0800b5
			public const int MyInfo_Civility_Mister = 2131230901;
			
			// aapt resource value: 0x7f0800aa
			public const int MyInfo_Country = 2131230890;
			
			// aapt resource value: 0x7f0800b1
			public const int MyInfo_Country_FRA = 2131230897;
			
			// aapt resource value: 0x7f0800b2
			public const int MyInfo_Country_GBR = 2131230898;
			
			// aapt resource value: 0x7f0800b3
			public const int MyInfo_Country_USA = 2131230899;
			
			// aapt resource value: 0x7f080117
			public const int MyInfo_FormDontFix = 2131230999;
			
			// aapt resource value: 0x7f080116
			public const int MyInfo_FormFix = 2131230998;
			
			// aapt resource value: 0x7f080115
			public const int MyInfo_FormHasErrors = 2131230997;
			
			// aapt resource value: 0x7f0800af
			public const int MyInfo_SelectPhoto = 2131230895;
			
			// aapt resource value: 0x7f0800b0
			public const int MyInfo_TakePhoto = 2131230896;
			
			// aapt resource value: 0x7f0800a8
			public const int MyInfo_Title = 2131230888;
			
			// aapt resource value: 0x7f0800ae
			public const int MyInfo_Zip = 2131230894;
			
			// aapt resource value: 0x7f080071
			public const int OK = 2131230833;
			
			// aapt resource value: 0x7f080072
			public const int Password = 2131230834;
			
			// aapt resource value: 0x7f08011e
			public const int Relationship_Brother = 2131231006;
			
			// aapt resource value: 0x7f08011b
			public const int Relationship_Father = 2131231003;
			
			// aapt resource value: 0x7f08011c
			public const int Relationship_Mother = 2131231004;
			
			// aapt resource value: 0x7f08011f
			public const int Relationship_Other = 2131231007;
			
			// aapt resource value: 0x7f08011d
			public const int Relationship_Sister = 2131231005;
			
			// aapt resource value: 0x7f0800c9
			public const int RunEnded_Cancel = 2131230921;
			
			// aapt resource value: 0x7f0800c4
			public const int RunEnded_Close = 2131230916;
			
			// aapt resource value: 0x7f0800c3
			public const int RunEnded_Distance = 2131230915;
			
			// aapt resource value: 0x7f0800c0
			public const int RunEnded_Headline = 2131230912;
			
			// aapt resource value: 0x7f0800c1
			public const int RunEnded_Subheadline = 2131230913;
			
			// aapt resource value: 0x7f0800c2
			public const int RunEnded_Summary = 2131230914;
			
			// aapt resource value: 0x7f0800c8
			public const int RunStarting_DisclaimerBody = 2131230920;
			
			// aapt resource value: 0x7f0800c7
			public const int RunStarting_DisclaimerHead = 2131230919;
			
			// aapt resource value: 0x7f0800c5
			public const int RunStarting_Headline = 2131230917;
			
			// aapt resource value: 0x7f0800c6
			public const int RunStarting_Subheadline = 2131230918;
			
			// aapt resource value: 0x7f08015a
			public const int Save = 2131231066;
			
			// aapt resource value: 0x7f080121
			public const int SaveFailed = 2131231009;
			
			// aapt resource value: 0x7f080110
			public const int Settings_ChooseEcallLanguage = 2131230992;
			
			// aapt resource value: 0x7f080097
			public const int Settings_Confidentiality = 2131230871;
			
			// aapt resource value: 0x7f080107
			public const int Settings_EcallLanguage = 2131230983;
			
			// aapt resource value: 0x7f0800a0
			public const int Settings_EmergencyContacts = 2131230880;
			
			// aapt resource value: 0x7f0800e4
			public const int Settings_ManageJalvarex = 2131230948;
			
			// aapt resource value: 0x7f080095
			public const int Settings_Password = 2131230869;
			
			// aapt resource value: 0x7f0800e0
			public const int Settings_ShareApp = 2131230944;
			
			// aapt resource value: 0x7f080096
			public const int Settings_Terms = 2131230870;
			
			// aapt resource value: 0x7f080093
			public const int Settings_Title = 2131230867;
			
			// aapt resource value: 0x7f080106
			public const int Settings_UsageTerms = 2131230982;
			
			// aapt resource value: 0x7f0800dd
			public const int ShareAppContent = 2131230941;
			
			// aapt resource value: 0x7f0800df
			public const int ShareAppEmailSubject = 2131230943;
			
			// aapt resource value: 0x7f0800de
			public const int ShareAppUrl = 2131230942;
			
			// aapt resource value: 0x7f080122
			public const int SignInWithEmail_CityHint = 2131231010;
			
			// aapt resource value: 0x7f080073
			public const int SignInWithEmail_EmailHint = 2131230835;
			
			// aapt resource value: 0x7f080074
			public const int SignInWithEmail_ForgotPassword = 2131230836;
			
			// aapt resource value: 0x7f080075
			public const int SignInWithEmail_InvalidEmailBody = 2131230837;
			
			// aapt resource value: 0x7f080076
			public const int SignInWithEmail_InvalidEmailTitle = 2131230838;
			
			// aapt resource value: 0x7f080077
			public const int SignInWithEmail_InvalidPasswordBody = 2131230839;
			
			// aapt resource value: 0x7f080078
			public const int SignInWithEmail_InvalidPasswordTitle = 2131230840;
			
			// aapt resource value: 0x7f080079
			public const int SignInWithEmail_Next = 2131230841;
			
			// aapt resource value: 0x7f08007a
			public const int SignInWithEmail_PasswordHint = 2131230842;
			
			// aapt resource value: 0x7f08007b
			public const int SignInWithEmail_ResetPasswordConfirm = 2131230843;
			
			// aapt resource value: 0x7f08007c
			public const int SignInWithEmail_ResetPasswordDone = 2131230844;
			
			// aapt resource value: 0x7f0800fe
			public const int SignInWithEmail_VehiculePlateHint = 2131230974;
			
			// aapt resource value: 0x7f0800fd
			public const int SignInWithEmail_VehiculeTypeHint = 2131230973;
			
			// aapt resource value: 0x7f08007d
			public const int SignIn_ChooseLogin = 2131230845;
			
			// aapt resource value: 0x7f080146
			public const int SignIn_FacebookEmailRequired = 2131231046;
			
			// aapt resource value: 0x7f08007e
			public const int SignIn_Headline = 2131230846;
			
			// aapt resource value: 0x7f08007f
			public const int SignIn_Or = 2131230847;
			
			// aapt resource value: 0x7f08013e
			public const int SignIn_SessionExpired_Body = 2131231038;
			
			// aapt resource value: 0x7f08013f
			public const int SignIn_SessionExpired_Title = 2131231039;
			
			// aapt resource value: 0x7f080091
			public const int SignIn_SignIn = 2131230865;
			
			// aapt resource value: 0x7f080080
			public const int SignIn_Subheadline = 2131230848;
			
			// aapt resource value: 0x7f0800f5
			public const int SignIn_Subheadline2 = 2131230965;
			
			// aapt resource value: 0x7f0800f6
			public const int SignIn_Subheadline3 = 2131230966;
			
			// aapt resource value: 0x7f080081
			public const int SignIn_WithEmail = 2131230849;
			
			// aapt resource value: 0x7f080082
			public const int SignIn_WithFacebook = 2131230850;
			
			// aapt resource value: 0x7f080083
			public const int SignIn_WithGoogle = 2131230851;
			
			// aapt resource value: 0x7f080139
			public const int SignUpWithEmail_AcceptUsageConditions = 2131231033;
			
			// aapt resource value: 0x7f08008a
			public const int SignUpWithEmail_ErrorAccountExists = 2131230858;
			
			// aapt resource value: 0x7f080088
			public const int SignUpWithEmail_FirstNameHint = 2131230856;
			
			// aapt resource value: 0x7f080089
			public const int SignUpWithEmail_LastNameHint = 2131230857;
			
			// aapt resource value: 0x7f08014b
			public const int SignUpWithEmail_PasswordHint = 2131231051;
			
			// aapt resource value: 0x7f080087
			public const int SignUpWithEmail_PhoneHint = 2131230855;
			
			// aapt resource value: 0x7f080104
			public const int SignUpWithEmail_PhoneRegionPickerDone = 2131230980;
			
			// aapt resource value: 0x7f080103
			public const int SignUpWithEmail_PhoneRegionPickerTitle = 2131230979;
			
			// aapt resource value: 0x7f08013a
			public const int SignUpWithEmail_ReadUsageConditions = 2131231034;
			
			// aapt resource value: 0x7f080086
			public const int SignupRecoverPassword_Password2Hint = 2131230854;
			
			// aapt resource value: 0x7f080098
			public const int SignupRecoverPassword_PasswordChanged = 2131230872;
			
			// aapt resource value: 0x7f080085
			public const int SignupRecoverPassword_PasswordHint = 2131230853;
			
			// aapt resource value: 0x7f080084
			public const int SignupRecoverPassword_Save = 2131230852;
			
			// aapt resource value: 0x7f08012c
			public const int StopLight_BreakLight = 2131231020;
			
			// aapt resource value: 0x7f08012b
			public const int StopLight_SideLight = 2131231019;
			
			// aapt resource value: 0x7f08012a
			public const int StopLight_WarningLight = 2131231018;
			
			// aapt resource value: 0x7f080092
			public const int Validation_Email_CanNotHaveSpace = 2131230866;
			
			// aapt resource value: 0x7f08010e
			public const int Validation_Email_Invalid = 2131230990;
			
			// aapt resource value: 0x7f08008c
			public const int Validation_Password_MustHaveADigit = 2131230860;
			
			// aapt resource value: 0x7f08008e
			public const int Validation_Password_MustHaveALowerLetter = 2131230862;
			
			// aapt resource value: 0x7f08008d
			public const int Validation_Password_MustHaveAnUppperLetter = 2131230861;
			
			// aapt resource value: 0x7f08008f
			public const int Validation_Password_NotLongEnough = 2131230863;
			
			// aapt resource value: 0x7f080090
			public const int Validation_Password_TooLong = 2131230864;
			
			// aapt resource value: 0x7f08008b
			public const int Validation_Phone_Invalid = 2131230859;
			
			// aapt resource value: 0x7f08014d
			public const int Validation_Plate_Invalid = 2131231053;
			
			// aapt resource value: 0x7f0800fc
			public const int VehiculeTypeWheels = 2131230972;
			
			// aapt resource value: 0x7f0800d6
			public const int Webview_ErrorTitle = 2131230934;
			
			// aapt resource value: 0x7f0800d7
			public const int Webview_FailNavigation = 2131230935;
			
			// aapt resource value: 0x7f08013c
			public const int Webview_LeaveAppBody = 2131231036;
			
			// aapt resource value: 0x7f08013b
			public const int Webview_LeaveAppTitle = 2131231035;
			
			// aapt resource value: 0x7f080030
			public const int abc_action_bar_home_description = 2131230768;
			
			// aapt resource value: 0x7f080031
			public const int abc_action_bar_up_description = 2131230769;
			
			// aapt resource value: 0x7f080032
			public const int abc_action_menu_overflow_description = 2131230770;
			
			// aapt resource value: 0x7f080033
			public const int abc_action_mode_done = 2131230771;
			
			// aapt resource value: 0x7f080034
			public const int abc_activity_chooser_view_see_all = 2131230772;
			
			// aapt resource value: 0x7f080035
			public const int abc_activitychooserview_choose_application = 2131230773;
			
			// aapt resource value: 0x7f080036
			public const int abc_capital_off = 2131230774;
			
			// aapt resource value: 0x7f080037
			public const int abc_capital_on = 2131230775;
			
			// aapt resource value: 0x7f080042
			public const int abc_font_family_body_1_material = 2131230786;
			
			// aapt resource value: 0x7f080043
			public const int abc_font_family_body_2_material = 2131230787;
			
			// aapt resource value: 0x7f080044
			public const int abc_font_family_button_material = 2131230788;
			
			// aapt resource value: 0x7f080045
			public const int abc_font_family_caption_material = 2131230789;
			
			// aapt resource value: 0x7f080046
			public const int abc_font_family_display_1_material = 2131230790;
			
			// aapt resource value: 0x7f080047
			public const int abc_font_family_display_2_material = 2131230791;
			
			// aapt resource value: 0x7f080048
			public const int abc_font_family_display_3_material = 2131230792;
			
			// aapt resource value: 0x7f080049
			public const int abc_font_family_display_4_material = 2131230793;
			
			// aapt resource value: 0x7f08004a
			public const int abc_font_family_headline_material = 2131230794;
			
			// aapt resource value: 0x7f08004b
			public const int abc_font_family_menu_material = 2131230795;
			
			// aapt resource value: 0x7f08004c
			public const int abc_font_family_subhead_material = 2131230796;
			
			// aapt resource value: 0x7f08004d
			public const int abc_font_family_title_material = 2131230797;
			
			// aapt resource value: 0x7f080038
			public const int abc_search_hint = 2131230776;
			
			// aapt resource value: 0x7f080039
			public const int abc_searchview_description_clear = 2131230777;
			
			// aapt resource value: 0x7f08003a
			public const int abc_searchview_description_query = 2131230778;
			
			// aapt resource value: 0x7f08003b
			public const int abc_searchview_description_search = 2131230779;
			
			// aapt resource value: 0x7f08003c
			public const int abc_searchview_description_submit = 2131230780;
			
			// aapt resource value: 0x7f08003d
			public const int abc_searchview_description_voice = 2131230781;
			
			// aapt resource value: 0x7f08003e
			public const int abc_shareactionprovider_share_with = 2131230782;
			
			// aapt resource value: 0x7f08003f
			public const int abc_shareactionprovider_share_with_application = 2131230783;
			
			// aapt resource value: 0x7f080040
			public const int abc_toolbar_collapse_description = 2131230784;
			
			// aapt resource value: 0x7f08004e
			public const int appbar_scrolling_view_behavior = 2131230798;
			
			// aapt resource value: 0x7f080059
			public const int appcenter_distribute_dialog_actioned_on_disabled_toast = 2131230809;
			
			// aapt resource value: 0x7f08005a
			public const int appcenter_distribute_download_progress_number_format = 2131230810;
			
			// aapt resource value: 0x7f08005b
			public const int appcenter_distribute_downloading_mandatory_update = 2131230811;
			
			// aapt resource value: 0x7f08005c
			public const int appcenter_distribute_install = 2131230812;
			
			// aapt resource value: 0x7f08005d
			public const int appcenter_distribute_install_ready_message = 2131230813;
			
			// aapt resource value: 0x7f08005e
			public const int appcenter_distribute_install_ready_title = 2131230814;
			
			// aapt resource value: 0x7f08005f
			public const int appcenter_distribute_notification_category = 2131230815;
			
			// aapt resource value: 0x7f080060
			public const int appcenter_distribute_unknown_sources_dialog_message = 2131230816;
			
			// aapt resource value: 0x7f080061
			public const int appcenter_distribute_unknown_sources_dialog_settings = 2131230817;
			
			// aapt resource value: 0x7f080062
			public const int appcenter_distribute_update_dialog_download = 2131230818;
			
			// aapt resource value: 0x7f080063
			public const int appcenter_distribute_update_dialog_message_mandatory = 2131230819;
			
			// aapt resource value: 0x7f080064
			public const int appcenter_distribute_update_dialog_message_optional = 2131230820;
			
			// aapt resource value: 0x7f080065
			public const int appcenter_distribute_update_dialog_postpone = 2131230821;
			
			// aapt resource value: 0x7f080066
			public const int appcenter_distribute_update_dialog_title = 2131230822;
			
			// aapt resource value: 0x7f080067
			public const int appcenter_distribute_update_dialog_view_release_notes = 2131230823;
			
			// aapt resource value: 0x7f080068
			public const int appcenter_distribute_update_failed_dialog_ignore = 2131230824;
			
			// aapt resource value: 0x7f080069
			public const int appcenter_distribute_update_failed_dialog_message = 2131230825;
			
			// aapt resource value: 0x7f08006a
			public const int appcenter_distribute_update_failed_dialog_reinstall = 2131230826;
			
			// aapt resource value: 0x7f08006b
			public const int appcenter_distribute_update_failed_dialog_title = 2131230827;
			
			// aapt resource value: 0x7f08004f
			public const int bottom_sheet_behavior = 2131230799;
			
			// aapt resource value: 0x7f080050
			public const int character_counter_pattern = 2131230800;
			
			// aapt resource value: 0x7f080019
			public const int com_facebook_device_auth_instructions = 2131230745;
			
			// aapt resource value: 0x7f08001a
			public const int com_facebook_image_download_unknown_error = 2131230746;
			
			// aapt resource value: 0x7f08001b
			public const int com_facebook_internet_permission_error_message = 2131230747;
			
			// aapt resource value: 0x7f08001c
			public const int com_facebook_internet_permission_error_title = 2131230748;
			
			// aapt resource value: 0x7f08001d
			public const int com_facebook_like_button_liked = 2131230749;
			
			// aapt resource value: 0x7f08001e
			public const int com_facebook_like_button_not_liked = 2131230750;
			
			// aapt resource value: 0x7f08001f
			public const int com_facebook_loading = 2131230751;
			
			// aapt resource value: 0x7f080020
			public const int com_facebook_loginview_cancel_action = 2131230752;
			
			// aapt resource value: 0x7f080021
			public const int com_facebook_loginview_log_in_button = 2131230753;
			
			// aapt resource value: 0x7f080022
			public const int com_facebook_loginview_log_in_button_continue = 2131230754;
			
			// aapt resource value: 0x7f080023
			public const int com_facebook_loginview_log_in_button_long = 2131230755;
			
			// aapt resource value: 0x7f080024
			public const int com_facebook_loginview_log_out_action = 2131230756;
			
			// aapt resource value: 0x7f080025
			public const int com_facebook_loginview_log_out_button = 2131230757;
			
			// aapt resource value: 0x7f080026
			public const int com_facebook_loginview_logged_in_as = 2131230758;
			
			// aapt resource value: 0x7f080027
			public const int com_facebook_loginview_logged_in_using_facebook = 2131230759;
			
			// aapt resource value: 0x7f080028
			public const int com_facebook_send_button_text = 2131230760;
			
			// aapt resource value: 0x7f080029
			public const int com_facebook_share_button_text = 2131230761;
			
			// aapt resource value: 0x7f08002a
			public const int com_facebook_smart_device_instructions = 2131230762;
			
			// aapt resource value: 0x7f08002b
			public const int com_facebook_smart_device_instructions_or = 2131230763;
			
			// aapt resource value: 0x7f08002c
			public const int com_facebook_smart_login_confirmation_cancel = 2131230764;
			
			// aapt resource value: 0x7f08002d
			public const int com_facebook_smart_login_confirmation_continue_as = 2131230765;
			
			// aapt resource value: 0x7f08002e
			public const int com_facebook_smart_login_confirmation_title = 2131230766;
			
			// aapt resource value: 0x7f08002f
			public const int com_facebook_tooltip_default = 2131230767;
			
			// aapt resource value: 0x7f080008
			public const int common_google_play_services_enable_button = 2131230728;
			
			// aapt resource value: 0x7f080009
			public const int common_google_play_services_enable_text = 2131230729;
			
			// aapt resource value: 0x7f08000a
			public const int common_google_play_services_enable_title = 2131230730;
			
			// aapt resource value: 0x7f08000b
			public const int common_google_play_services_install_button = 2131230731;
			
			// aapt resource value: 0x7f08000c
			public const int common_google_play_services_install_text = 2131230732;
			
			// aapt resource value: 0x7f08000d
			public const int common_google_play_services_install_title = 2131230733;
			
			// aapt resource value: 0x7f08000e
			public const int common_google_play_services_notification_ticker = 2131230734;
			
			// aapt resource value: 0x7f080007
			public const int common_google_play_services_unknown_issue = 2131230727;
			
			// aapt resource value: 0x7f08000f
			public const int common_google_play_services_unsupported_text = 2131230735;
			
			// aapt resource value: 0x7f080010
			public const int common_google_play_services_update_button = 2131230736;
			
			// aapt resource value: 0x7f080011
			public const int common_google_play_services_update_text = 2131230737;
			
			// aapt resource value: 0x7f080012
			public const int common_google_play_services_update_title = 2131230738;
			
			// aapt resource value: 0x7f080013
			public const int common_google_play_services_updating_text = 2131230739;
			
			// aapt resource value: 0x7f080014
			public const int common_google_play_services_wear_update_text = 2131230740;
			
			// aapt resource value: 0x7f080015
			public const int common_open_on_phone = 2131230741;
			
			// aapt resource value: 0x7f080016
			public const int common_signin_button_text = 2131230742;
			
			// aapt resource value: 0x7f080017
			public const int common_signin_button_text_long = 2131230743;
			
			// aapt resource value: 0x7f080002
			public const int default_web_client_id = 2131230722;
			
			// aapt resource value: 0x7f080057
			public const int fab_scroll_shrink_grow_autohide_behavior = 2131230807;
			
			// aapt resource value: 0x7f08006c
			public const int facebook_app_id = 2131230828;
			
			// aapt resource value: 0x7f08006e
			public const int facebook_displayname = 2131230830;
			
			// aapt resource value: 0x7f08006d
			public const int fb_login_protocol_scheme = 2131230829;
			
			// aapt resource value: 0x7f080003
			public const int firebase_database_url = 2131230723;
			
			// aapt resource value: 0x7f080000
			public const int gcm_defaultSenderId = 2131230720;
			
			// aapt resource value: 0x7f080004
			public const int google_api_key = 2131230724;
			
			// aapt resource value: 0x7f080001
			public const int google_app_id = 2131230721;
			
			// aapt resource value: 0x7f080005
			public const int google_crash_reporting_api_key = 2131230725;
			
			// aapt resource value: 0x7f080006
			public const int google_storage_bucket = 2131230726;
			
			// aapt resource value: 0x7f080018
			public const int messenger_send_button_text = 2131230744;
			
			// aapt resource value: 0x7f080051
			public const int password_toggle_content_description = 2131230801;
			
			// aapt resource value: 0x7f080052
			public const int path_password_eye = 2131230802;
			
			// aapt resource value: 0x7f080053
			public const int path_password_eye_mask_strike_through = 2131230803;
			
			// aapt resource value: 0x7f080054
			public const int path_password_eye_mask_visible = 2131230804;
			
			// aapt resource value: 0x7f080055
			public const int path_password_strike_through = 2131230805;
			
			// aapt resource value: 0x7f080041
			public const int search_menu_title = 2131230785;
			
			// aapt resource value: 0x7f080056
			public const int status_bar_notification_info_overflow = 2131230806;
			
			// aapt resource value: 0x7f08006f
			public const int valvonix_picturepicker_fileprovidername = 2131230831;
			
			// aapt resource value: 0x7f080058
			public const int view_scroll_translation_autohide_behavior = 2131230808;
			
			/// <summary>
			/// Runs once, before the first access to a non-const static member of this class. Every
			/// field here is const, and C# copies const values into the calling code at compile
			/// time. So reading a constant such as Resource.String.Cancel does not run this
			/// constructor, and callers keep whatever value was compiled into them. Changing a
			/// value here only reaches code that is rebuilt against it.
			/// </summary>
			static String()
			{
				// Asks the Android runtime to bring resource ID fields up to date with the values
				// the running app was packaged with. It runs from the type initializer so that it
				// happens at most once per app domain, before any static method of this class
				// could run.
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			/// <summary>
			/// Private so the class cannot be instantiated. It only groups constants, and with no
			/// accessible constructor, no code outside this class can create an instance.
			/// </summary>
			private String()
			{
			}
		}
	}
}
#pragma warning restore 1591
