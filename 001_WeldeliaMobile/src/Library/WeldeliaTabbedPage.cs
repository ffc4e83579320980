/*
 * A TabbedPage with badge texts, colors read from style tags, and a bindable ChildrenList that
 * rebuilds the tabs. SetBadge writes one entry of Badges, then raises ChangeBadge so listeners can
 * redraw. Setting ChildrenList clears Children and adds the new pages in order. Each tab change
 * starts a forced full garbage collection on a background task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Weldelia.Mobile.Helpers;

namespace Weldelia.Mobile.Library
{
	public class WeldeliaTabbedPage : TabbedPage
	{
		public delegate void OnChangeBadgeEventHandler();

		public List<string> Badges { get; set; }

		public event OnChangeBadgeEventHandler ChangeBadge;

		public Color TintColor { get; set; }

		public Color DisabledColor { get; set; }

		public Color BadgeColor { get; set; }

		public Color BadgeTextColor { get; set; }

		public WeldeliaTabbedPage()
		{
			// Badges starts empty, so entries must be added before SetBadge writes to them; an
			// index outside the list throws ArgumentOutOfRangeException.
			Badges = new List<string>();

			DisabledColor = FormatHelper.Style.GetColorTag("TabBar_Disable");

			BadgeColor = FormatHelper.Style.GetColorTag("Contador_Background");
			BadgeTextColor = FormatHelper.Style.GetColorTag("Contador_Texto");

			BackgroundColor = Color.White;
		}

		protected override void OnCurrentPageChanged()
		{
			base.OnCurrentPageChanged();

			// This runs on a task, so switching tabs does not wait for the collection to finish.
			Task.Factory.StartNew(() =>
				GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced)
				);
		}

		internal void OnChangeBadge()
		{
			if (ChangeBadge != null)
			{
				ChangeBadge();
			}
		}

		public void SetBadge(int postion, string value)
		{
			Badges[postion] = value;

			OnChangeBadge();
		}

		private static void UpdateList(BindableObject bindable, object oldValue, object newValue)
		{
			var uw = bindable as WeldeliaTabbedPage;
			if (uw != null)
			{
				uw.Children.Clear();
				// The new value is cast with as, so a null or non-IList value makes this foreach
				// throw NullReferenceException.
				foreach (var a in newValue as IList<Page>)
				{
					uw.Children.Add(a);
				}

			}
		}

		/// <summary>
		/// UpdateList is the property-changed callback, so each new list replaces every current
		/// tab.
		/// </summary>
		public static Xamarin.Forms.BindableProperty ChildrenListProperty = Xamarin.Forms.BindableProperty.Create("ChildrenList", typeof(IList<Page>), typeof(WeldeliaTabbedPage), new List<Page>(), Xamarin.Forms.BindingMode.TwoWay, null, UpdateList);
		public IList<Page> ChildrenList
		{
			get { return (IList<Page>)GetValue(ChildrenListProperty); }
			set { SetValue(ChildrenListProperty, value); }
		}
	}
}
