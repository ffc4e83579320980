/*
 * A ListView with parameterless BeginUpdate and EndUpdate events, raised by OnBeginUpdate and
 * OnEndUpdate. It also has a two-way bindable Chat flag that defaults to false, and plain
 * AllowSelection and SelectionStyleDisabled flags.
 */
using Xamarin.Forms;

namespace Weldelia.Mobile.Library
{
	public class WeldeliaListView : ListView
	{
		public delegate void OnBeginUpdateEventHandler();

		public event OnBeginUpdateEventHandler BeginUpdate;

		public virtual void OnBeginUpdate()
		{
			BeginUpdate?.Invoke();
		}

		public delegate void OnEndUpdateEventHandler();

		public event OnEndUpdateEventHandler EndUpdate;

		public virtual void OnEndUpdate()
		{
			EndUpdate?.Invoke();
		}

		public static readonly BindableProperty ChatProperty =
			BindableProperty.Create("Chat", typeof(bool), typeof(WeldeliaListView), false, BindingMode.TwoWay);

		public bool AllowSelection { get; set; }

		public bool SelectionStyleDisabled { get; set; }

		public bool Chat
		{
			get { return (bool)GetValue(ChatProperty); }
			set { SetValue(ChatProperty, value); }
		}

		public WeldeliaListView()
		{
			// Both constructors switch AllowSelection on, so selection stays allowed unless a
			// caller sets it to false.
			AllowSelection = true;
		}

		public WeldeliaListView(ListViewCachingStrategy strategy)
		    : base(strategy)
		{
			AllowSelection = true;
		}
	}
}
