/*
 * A SearchBar whose OnCancel command is kept in a two-way bindable property with a null default.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Weldelia.Mobile.Library
{
	public class WeldeliaSearchBar : SearchBar
	{
		public static readonly BindableProperty OnCancelProperty =
			BindableProperty.Create("OnCancel", typeof(ICommand), typeof(ICommand), null, BindingMode.TwoWay);

		public ICommand OnCancel
		{
			get { return (ICommand)GetValue(OnCancelProperty); }
			set { SetValue(OnCancelProperty, value); }
		}
	}
}
