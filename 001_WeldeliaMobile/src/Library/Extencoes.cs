/*
 * Replaces the contents of an ObservableCollection with the items of a given list, in that list's
 * order. Any failure is passed to ErrorHelper.TratarErro and is not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Weldelia.Mobile.Helpers;

namespace Weldelia.Mobile.Library
{
	public static class Extencoes
	{
		public static void Sort<T>(this ObservableCollection<T> observable, IList<T> sorted)
			where T : class
		{
			try
			{
				observable.Clear();
				foreach (var item in sorted)
					observable.Add(item);
			}
			catch(Exception ex)
			{
				ErrorHelper.TratarErro(typeof(Extencoes), "Sort", ex);
			}
		}

	}
	}
