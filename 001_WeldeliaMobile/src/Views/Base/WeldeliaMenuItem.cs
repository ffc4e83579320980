/*
 * Holds the display state of one menu entry and raises PropertyChanged for each bound property so
 * a view can redraw it. SetSelected swaps the background and text colors from the app style and
 * toggles a "_sel" suffix on the icon name. Entries with a nonzero TypeExec deselect themselves
 * 500 ms after being selected.
 */
using System;
using System.ComponentModel;
using Weldelia.Mobile.Helpers;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace Weldelia.Mobile.Views.Base
{
	public class WeldeliaMenuItem : INotifyPropertyChanged
	{
		string _iconSource;
		int? _badge;
		Color _bgColor;
		Color _textColor;

		public WeldeliaMenuItem()
		{
			// This runs before IconSource is assigned, so only the unselected colors are applied;
			// the icon name is still null and is skipped.
			SetSelected(false);
			IconSource = "arrow_left";
			TypeExec = 0;
		}

		public int Id { get; set; }
		public string Title { get; set; }

		public string IconSource
		{
			get { return _iconSource; }
			set
			{
				_iconSource = value;
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("IconSource"));
			}
		}

		public int? Badge
		{
			get { return _badge; }
			set
			{
				_badge = value;
				if (PropertyChanged != null)
				{
					PropertyChanged(this, new PropertyChangedEventArgs("Badge"));
					// IsBadge is computed from Badge, so bindings to it are notified here as well.
					PropertyChanged(this, new PropertyChangedEventArgs("IsBadge"));
				}
			}
		}

		public bool IsBadge { get { return Badge != null; } }

		public Color BgColor
		{
			get { return _bgColor; }
			set
			{
				_bgColor = value;
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("BgColor"));
			}
		}

		public Type Target { get; set; }

		public Color TextColor
		{
			get { return _textColor; }
			set
			{
				_textColor = value;
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("TextColor"));
			}
		}

		public Action Acao { get; set; }

		public int TypeExec { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;

		public async void SetSelected(bool isSelected)
		{
			if (isSelected)
			{
				BgColor = FormatHelper.Style.Colors.MenuBackground;
				TextColor = FormatHelper.Style.Colors.MenuTexto;
				if (!String.IsNullOrEmpty(IconSource))
					IconSource = IconSource + "_sel";

				if (TypeExec != 0)
				{
					// Keeps the highlight visible briefly, then reverts the colors and the icon.
					await Task.Delay(500);
					SetSelected(false);
				}
			}
			else
			{
				BgColor = FormatHelper.Style.Colors.MenuTexto;
				TextColor = FormatHelper.Style.Colors.MenuBackground;
				
				// Replace strips every "_sel", so "arrow_left_sel_sel" left by two selections
				// becomes "arrow_left".
				if (!String.IsNullOrEmpty(IconSource))
					IconSource = IconSource.Replace("_sel", String.Empty);
			}
		}
	}
}
