/*
 * An Editor that, while AutoSize is on, invalidates its measure on each text change so its size
 * can follow its content. It also offers a KeyboardDisabled event, which KeyboardDisable raises.
 */
using System;
using Xamarin.Forms;

namespace Weldelia.Mobile.Library
{
	public class LongTextEntry : Editor
	{
		private bool _autoSize;

		public bool AutoSize
		{
			get { return _autoSize; }
			set
			{
				_autoSize = value;
				if (value)
				{
					TextChanged += OnTextChanged;
				}
				else
				{
					// Removing a handler that is not attached does nothing, so switching AutoSize
					// off is harmless when it was never on.
					TextChanged -= OnTextChanged;
				}
			}
		}

		private void OnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
		{
			InvalidateMeasure();
		}

		public LongTextEntry()
			: this(false)
		{
		}

		public event EventHandler KeyboardDisabled;

		public void KeyboardDisable()
		{
			KeyboardDisabled?.Invoke(this, new EventArgs());
		}


		public LongTextEntry(bool autosize)
		{
			this.AutoSize = autosize;
			if (autosize)
			{
				TextChanged += OnTextChanged;
			}
		}
	}
}
