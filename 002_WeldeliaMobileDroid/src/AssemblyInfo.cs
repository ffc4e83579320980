using Xamarin.Forms;
using Syncfusion.SfSchedule.XForms;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.Views.Pages;
using Weldelia.Mobile.Views.ViewContent;
using Weldelia.Mobile.Droid;
using Weldelia.Mobile.Droid.Library;
using Weldelia.Mobile.Droid.Services;

[assembly: Dependency(typeof(ClipBoardService))]
[assembly: Dependency(typeof(ConnectService))]
[assembly: Dependency(typeof(DownloadHelper))]
[assembly: Dependency(typeof(FacebookService))]
[assembly: Dependency(typeof(NotificationService))]
[assembly: Dependency(typeof(PathService))]
[assembly: Dependency(typeof(UploadService))]
[assembly: Dependency(typeof(WeldeliaService))]
[assembly: Dependency(typeof(YouTubeService))]

[assembly: ExportRenderer(typeof(ButtonNoBorder), typeof(ButtonNoBorderRenderer))]
[assembly: ExportRenderer(typeof(CustomFrame), typeof(CustomFrameRenderer))]
[assembly: ExportRenderer(typeof(ImageScrollView), typeof(ImageScrollViewRenderer))]
[assembly: ExportRenderer(typeof(LongTextEntry), typeof(LongTextEntryRenderer))]
[assembly: ExportRenderer(typeof(SfSchedule), typeof(MySfScheduleRenderer))]
[assembly: ExportRenderer(typeof(RelativeLayoutLongClick), typeof(RelativeLayoutLongClickRenderer))]
[assembly: ExportRenderer(typeof(WeldeliaBlackEntry), typeof(WeldeliaBlackEntryRenderer))]
[assembly: ExportRenderer(typeof(WeldeliaDatePicker), typeof(WeldeliaDatePickerRenderer))]
[assembly: ExportRenderer(typeof(WeldeliaListView), typeof(WeldeliaListViewRenderer))]
[assembly: ExportRenderer(typeof(WeldeliaNavigationPage), typeof(WeldeliaNavigationRenderer))]
[assembly: ExportRenderer(typeof(WeldeliaPicker), typeof(WeldeliaPickerRenderer))]
[assembly: ExportRenderer(typeof(WeldeliaSearchBar), typeof(WeldeliaSearchBarRenderer))]
[assembly: ExportRenderer(typeof(WeldeliaTabbedPage), typeof(WeldeliaTabbedRenderer))]
[assembly: ExportRenderer(typeof(WeldeliaTimePicker), typeof(WeldeliaTimePickerRenderer))]
[assembly: ExportRenderer(typeof(YoutubeView), typeof(YouTubeViewRenderer))]
[assembly: ExportRenderer(typeof(FacebookLoginPage), typeof(FacebookPageRenderer))]
[assembly: ExportCell(typeof(NoSelectedViewCell), typeof(CustomViewCellRenderer))]
[assembly: ExportCell(typeof(MsgViewCell), typeof(MsgVIewCellRenderer))]
[assembly: ExportCell(typeof(WeldeliaViewCell), typeof(WeldeliaCellRenderer))]
