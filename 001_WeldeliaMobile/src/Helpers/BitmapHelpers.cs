/*
 * Computes a size that keeps the proportion of the first two arguments, dividing and multiplying
 * in decimal and rounding to an int; a zero divisor throws DivideByZeroException.
 */
using System;

namespace Weldelia.Mobile.Helpers
{
	public static class BitmapHelpers
	{

		/// <summary>
		/// Scales to App.ScreenWidth: ai 400, li 600 and a width of 300 give 200.
		/// </summary>
		public static int CalcularNovaAltura(int ai, int li)
		{
			int lo = App.ScreenWidth;
			return Convert.ToInt32(Convert.ToDecimal(ai) / Convert.ToDecimal(li) * Convert.ToDecimal(lo));
		}

		public static int CalcularNovaAltura(int ai, int li, int nl)
		{
			return Convert.ToInt32(Convert.ToDecimal(ai) / Convert.ToDecimal(li) * Convert.ToDecimal(nl));
		}

		public static int CalcularNovaLargura(int li, int ai)
		{
			int lo = 1;
			return Convert.ToInt32(Convert.ToDecimal(li) / Convert.ToDecimal(ai) * Convert.ToDecimal(lo));
		}
	}
}
