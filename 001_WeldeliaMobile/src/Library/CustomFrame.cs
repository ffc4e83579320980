using Xamarin.Forms;

namespace Weldelia.Mobile.Library
{
	/// <summary>
	/// Frame drawn by its renderer as a rounded rectangle filled with OutlineColor.
	/// </summary>
	public class CustomFrame : Frame
	{
		public float BorderRadius { get; set; }

		public int BorderWidth { get; set; }

		public Color BorderColor { get; set; }
	}
}
