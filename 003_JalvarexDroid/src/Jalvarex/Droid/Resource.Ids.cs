#pragma warning disable 1591

namespace Jalvarex.Droid
{
	public partial class Resource
	{
		public partial class Drawable
		{
			// the notification small icon of NotificationService and LocationForegroundAndroidService
			public const int ic_notification = 0x7f020090;
		}

		public partial class Layout
		{
			/// <summary>
			/// Layout ids, passed to SetContentView or an inflater; BaseFragment inflates whichever
			/// of these a subclass returns as LayoutId. Because these are const, every assembly
			/// that uses one copies its value when it is built, so changing a value here needs
			/// those assemblies rebuilt. Names mix casing styles and must be used exactly as
			/// written.
			/// </summary>
			public const int Fragment_Accident = 0x7f030000;
			public const int Fragment_Ad = 0x7f030001;
			public const int Fragment_ChangePassword = 0x7f030002;
			public const int Fragment_ConfirmSmsCode = 0x7f030003;
			public const int Fragment_ContactList = 0x7f030004;
			public const int Fragment_EcallInfos = 0x7f030005;
			public const int contactPropertyPickerFragment = 0x7f030006;
			public const int fragment_datepicker = 0x7f030007;
			public const int fragment_internalweb = 0x7f030008;
			public const int fragment_wheelpicker = 0x7f030009;
			public const int home_manage_jalvarex_view = 0x7f03000a;
			public const int home_manage_subscription_view = 0x7f03000b;
			public const int home_menu_view = 0x7f03000c;
			public const int home_my_info_view = 0x7f03000d;
			public const int home_run_ended_view = 0x7f03000e;
			public const int home_run_starting_view = 0x7f03000f;
			public const int home_settings_view = 0x7f030010;
			public const int home_view = 0x7f030011;
			public const int item_ble_device = 0x7f030012;
			public const int item_contact_editable = 0x7f030013;
			public const int item_contact_picker_contact = 0x7f030014;
			public const int item_contact_picker_value = 0x7f030015;
			public const int item_contact_readonly = 0x7f030016;
			public const int item_setting = 0x7f030017;
			/// <summary>
			/// The layout SignInActivity sets in OnCreate; its content_frame, an Id entry below, is
			/// where that activity shows the sign-in fragments.
			/// </summary>
			public const int signin_view = 0x7f030018;
			public const int signin_select_method_view = 0x7f030019;
			public const int signin_with_email_step2_view = 0x7f03001a;
			public const int signin_with_email_view = 0x7f03001b;
			public const int signup_recover_password_view = 0x7f03001c;
			public const int signup_with_email_view = 0x7f03001d;
		}

		public partial class Raw
		{
			/// <summary>
			/// Raw ids refer to files packaged as they are, which code can open by id with
			/// Resources.OpenRawResource.
			/// </summary>
			public const int emergency_alarm = 0x7f040000;
			public const int fuzemeterbeep = 0x7f040001;
		}

		public partial class Id
		{
			/// <summary>
			/// View ids, used with FindViewById and in layout bindings to find one view inside an
			/// inflated layout. There is one value per name across all layouts. Views with the same
			/// id name in two layouts resolve to the same number, so a lookup must start from the
			/// right parent view.
			/// </summary>
			public const int accident_alertConfirmed = 0x7f070000;
			public const int accident_alertTime = 0x7f070001;
			public const int accident_call = 0x7f070002;
			public const int accident_cancel = 0x7f070003;
			public const int accident_close = 0x7f070004;
			public const int accident_confirm = 0x7f070005;
			public const int accident_headline = 0x7f070006;
			public const int accident_titleLine1 = 0x7f070007;
			public const int accident_titleLine2 = 0x7f070008;
			public const int ad_body = 0x7f070009;
			public const int ad_close = 0x7f07000a;
			public const int ad_open = 0x7f07000b;
			public const int appbarlayout = 0x7f07000c;
			public const int bleDevice_name = 0x7f07000d;
			public const int bleDevice_style = 0x7f07000e;
			public const int btnBack = 0x7f07000f;
			public const int btnEndSession = 0x7f070010;
			public const int btnForward = 0x7f070011;
			public const int changePassword_current = 0x7f070012;
			public const int changePassword_new = 0x7f070013;
			public const int changePassword_new2 = 0x7f070014;
			public const int confirmSmsCode_code = 0x7f070015;
			public const int confirmSmsCode_skip = 0x7f070016;
			public const int contactList_displayName = 0x7f070017;
			public const int contactList_emptyHeadline = 0x7f070018;
			public const int contactList_emptySubheadline = 0x7f070019;
			public const int contactPicker_fullName = 0x7f07001a;
			public const int contactPicker_search = 0x7f07001b;
			public const int contactPicker_thumbnail = 0x7f07001c;
			public const int contactPicker_value = 0x7f07001d;
			public const int contact_delete = 0x7f07001e;
			public const int contact_line1 = 0x7f07001f;
			public const int contact_line2 = 0x7f070020;
			public const int contact_notifyAccident = 0x7f070021;
			public const int contact_order = 0x7f070022;
			public const int contact_relationship = 0x7f070023;
			public const int contact_shareLocation = 0x7f070024;
			/// <summary>
			/// SignInActivity's summary names content_frame as the container its sign-in fragments
			/// are shown in. Code that refers to these container names by constant stops building
			/// if one is renamed here alone.
			/// </summary>
			public const int content_frame = 0x7f070025;
			public const int content_menu = 0x7f070026;
			public const int content_screen = 0x7f070027;
			public const int datePicker_date = 0x7f070028;
			public const int datePicker_done = 0x7f070029;
			public const int datePicker_headline = 0x7f07002a;
			public const int drawer = 0x7f07002b;
			public const int ecallInfo_enableEcall = 0x7f07002c;
			public const int fContentHome = 0x7f07002d;
			public const int fContentHomeFull = 0x7f07002e;
			public const int home_battery = 0x7f07002f;
			public const int home_breakLight = 0x7f070030;
			public const int home_breakLightOn = 0x7f070031;
			public const int home_cto = 0x7f070032;
			public const int home_jalvarexName = 0x7f070033;
			public const int home_lights = 0x7f070034;
			public const int home_mapSwitch = 0x7f070035;
			public const int home_menu = 0x7f070036;
			public const int home_noDevice = 0x7f070037;
			public const int home_noDeviceSubhead = 0x7f070038;
			public const int home_pause = 0x7f070039;
			public const int home_ride = 0x7f07003a;
			public const int home_rideDistance = 0x7f07003b;
			public const int home_rideSpeed = 0x7f07003c;
			public const int home_rideTime = 0x7f07003d;
			public const int home_sideLight = 0x7f07003e;
			public const int home_sideLightOn = 0x7f07003f;
			public const int home_simulateCrash = 0x7f070040;
			public const int home_start = 0x7f070041;
			public const int home_stop = 0x7f070042;
			public const int home_warningLight = 0x7f070043;
			public const int home_warningLightOn = 0x7f070044;
			public const int listView = 0x7f070045;
			public const int manageJalvarex_devices = 0x7f070046;
			public const int manageSubscription_body = 0x7f070047;
			public const int manageSubscription_openWebsite = 0x7f070048;
			public const int mapView = 0x7f070049;
			public const int mapView_scaleView = 0x7f07004a;
			public const int menu_close = 0x7f07004b;
			public const int menu_contacts = 0x7f07004c;
			public const int menu_devices = 0x7f07004d;
			public const int menu_logout = 0x7f07004e;
			public const int menu_myInfo = 0x7f07004f;
			public const int menu_photo = 0x7f070050;
			public const int menu_settings = 0x7f070051;
			public const int menu_settings2 = 0x7f070052;
			public const int menu_shutdownDevice = 0x7f070053;
			public const int menu_subscription = 0x7f070054;
			public const int menu_version = 0x7f070055;
			public const int mvxRecyclerView = 0x7f070056;
			public const int myInfo_addPicture = 0x7f070057;
			public const int myInfo_address1 = 0x7f070058;
			public const int myInfo_address2 = 0x7f070059;
			public const int myInfo_city = 0x7f07005a;
			public const int myInfo_firstName = 0x7f07005b;
			public const int myInfo_inputBirthDate = 0x7f07005c;
			public const int myInfo_inputBloodType = 0x7f07005d;
			public const int myInfo_inputCivility = 0x7f07005e;
			public const int myInfo_inputCountry = 0x7f07005f;
			public const int myInfo_inputPhoneRegion = 0x7f070060;
			public const int myInfo_inputVehiculeType = 0x7f070061;
			public const int myInfo_lastName = 0x7f070062;
			public const int myInfo_otherInfos = 0x7f070063;
			public const int myInfo_phone = 0x7f070064;
			public const int myInfo_photo = 0x7f070065;
			public const int myInfo_vehiculeBrand = 0x7f070066;
			public const int myInfo_vehiculeModel = 0x7f070067;
			public const int myInfo_vehiculePlate = 0x7f070068;
			public const int myInfo_zip = 0x7f070069;
			public const int nsv = 0x7f07006a;
			public const int oneBackStackFragment = 0x7f07006b;
			public const int progressBar = 0x7f07006c;
			public const int runEnded_cancel = 0x7f07006d;
			public const int runEnded_close = 0x7f07006e;
			public const int runEnded_distance = 0x7f07006f;
			public const int runEnded_speed = 0x7f070070;
			public const int runEnded_time = 0x7f070071;
			public const int runStarting = 0x7f070072;
			public const int rvContacts = 0x7f070073;
			public const int setting_title = 0x7f070074;
			public const int signIn_headline = 0x7f070075;
			public const int signIn_signIn = 0x7f070076;
			public const int signIn_subheadline = 0x7f070077;
			public const int signIn_subheadline2 = 0x7f070078;
			public const int signIn_subheadline3 = 0x7f070079;
			public const int toolbar = 0x7f07007a;
			public const int tvLanguage = 0x7f07007b;
			public const int web = 0x7f07007c;
			public const int wheelPicker = 0x7f07007d;
			public const int wheelPicker_done = 0x7f07007e;
			public const int wheelPicker_headline = 0x7f07007f;
			/// <summary>
			/// From here the names no longer follow the order of the lines above, but the values
			/// still continue by one from wheelPicker_headline. Lookups go by value, so the order
			/// of names has no effect, but no two entries may share a value.
			/// </summary>
			public const int signInSelectMethod_close = 0x7f070080;
			public const int signInSelectMethod_email = 0x7f070081;
			public const int signInSelectMethod_facebook = 0x7f070082;
			public const int signInSelectMethod_google = 0x7f070083;
			public const int signInSelectMethod_headline = 0x7f070084;
			public const int signInSelectMethod_or = 0x7f070085;
			public const int signInWithEmailStep2_error = 0x7f070086;
			public const int signInWithEmailStep2_forgot = 0x7f070087;
			public const int signInWithEmailStep2_next = 0x7f070088;
			public const int signInWithEmailStep2_password = 0x7f070089;
			public const int signInWithEmail_email = 0x7f07008a;
			public const int signInWithEmail_error = 0x7f07008b;
			public const int signInWithEmail_next = 0x7f07008c;
			public const int signUpWithEmail_email = 0x7f07008d;
			public const int signUpWithEmail_error = 0x7f07008e;
			public const int signUpWithEmail_next = 0x7f07008f;
			public const int signUpWithEmail_password = 0x7f070090;
			public const int signupRecoverPassword_error = 0x7f070091;
			public const int signupRecoverPassword_password = 0x7f070092;
			public const int signupRecoverPassword_password2 = 0x7f070093;
			public const int signupRecoverPassword_save = 0x7f070094;
		}

		public partial class Style
		{
			/// <summary>
			/// Style ids, passed where a style resource is expected. MvxPhotoView here is a
			/// separate constant from the Styleable array of the same name, since each nested class
			/// keeps its names apart.
			/// </summary>
			public const int DialogContactHelperBold = 0x7f090000;
			public const int DialogContactHelperItalic = 0x7f090001;
			public const int DialogContactHelperLight = 0x7f090002;
			public const int DialogContactHelperNormal = 0x7f090003;
			public const int DialogContactPrefixBold = 0x7f090004;
			public const int DialogContactPrefixItalic = 0x7f090005;
			public const int DialogContactPrefixLight = 0x7f090006;
			public const int DialogContactPrefixNormal = 0x7f090007;
			public const int MvxPhotoView = 0x7f090008;
		}

		public partial class Styleable
		{
			/// <summary>
			/// Each Styleable array lists the attribute ids of one custom view and is passed to
			/// ObtainStyledAttributes to read those attributes from a layout. The returned
			/// TypedArray follows the order of the ids. MvxImageView2 has three attributes and
			/// MvxPhotoView six. These are static readonly rather than const, because C# allows no
			/// const arrays.
			/// </summary>
			public static readonly int[] MvxImageView2 = { 0x7f010000, 0x7f010001, 0x7f010002 };
			public static readonly int[] MvxPhotoView = { 0x7f010003, 0x7f010004, 0x7f010005, 0x7f010006, 0x7f010007, 0x7f010008 };
			/// <summary>
			/// Positions in the MvxPhotoView array and in the TypedArray read with it. For example,
			/// MvxPhotoView_strokeWidth = 5 selects the sixth id, 0x7f010008, and slot 5 of the
			/// TypedArray holds its value. These six indexes, 0 through 5, must stay in step with
			/// the array.
			/// </summary>
			public const int MvxPhotoView_antiAliasingColor = 0;
			public const int MvxPhotoView_isAntialiased = 1;
			public const int MvxPhotoView_strokeColor = 2;
			public const int MvxPhotoView_strokeMargin = 3;
			public const int MvxPhotoView_strokePadding = 4;
			public const int MvxPhotoView_strokeWidth = 5;
		}
	}
}
#pragma warning restore 1591
