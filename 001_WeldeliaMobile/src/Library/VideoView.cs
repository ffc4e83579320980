/*
 * A StackLayout that fills its parent and describes a video. It has a bindable VideoPath, commands
 * for play, pause or stop and load completion, and a thumbnail byte array. OnPlay and OnPause
 * raise parameterless events for any subscribers, and do nothing when there are none.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Weldelia.Mobile.Library
{
	public class VideoView : StackLayout
	{
		public delegate void OnPlayEventHandler();

		public event OnPlayEventHandler PlayEvent;

		public virtual void OnPlay()
		{
			PlayEvent?.Invoke();
		}

		public delegate void OnPauseEventHandler();

		public event OnPauseEventHandler PauseEvent;

		public virtual void OnPause()
		{
			PauseEvent?.Invoke();
		}

		/// <summary>
		/// The default is null and binding is two-way, so a path set on the control flows back to
		/// the bound source.
		/// </summary>
		public static readonly BindableProperty VideoPathProperty =
			BindableProperty.Create("VideoPath", typeof (string), typeof (VideoView), null, BindingMode.TwoWay);

		public VideoView()
		{
			HorizontalOptions = LayoutOptions.FillAndExpand;
			VerticalOptions = LayoutOptions.FillAndExpand;
		}

		public ICommand Play { get; set; }

		public ICommand PauseOrStop { get; set; }

		public ICommand LoadComplete { get; set; }

		public byte[] Thumbnail { get; set; }

		public string VideoPath
		{
			get { return (string) GetValue(VideoPathProperty); }
			set { SetValue(VideoPathProperty, value); }
		}
	}
}
