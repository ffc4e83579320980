/*
 * Holds the paging, sorting, keyword and sync-date settings of a list query, plus a filter object
 * of type T.
 */
using System;

namespace Weldelia.Models.Base
{
	public class ListConfigModel<T> where T : class
	{
		public ListConfigModel()
		{
			// T needs a public parameterless constructor, or this throws.
			ObjectFilter = Activator.CreateInstance<T>();
		}

		public T ObjectFilter { get; set; }

		public string Keyword { get; set; }

		public DateTime? DataSicronizacao { get; set; }

		public int FirstRecord { get; set; }
		public int CurrentPage { get; set; }
		public int RecordsPerPage { get; set; }
		public int RecordCount { get; set; }
		public string SortExpression { get; set; }
	}
}
