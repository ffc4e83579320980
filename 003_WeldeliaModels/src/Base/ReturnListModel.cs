/*
 * Wraps a list of T both as a request body and as a call result. The result also carries error
 * state and the list's paging configuration.
 */
using System.Collections.Generic;

namespace Weldelia.Models.Base
{
	public class ParameterListModel<T> where T : class
	{
		public ParameterListModel(List<T> lista)
		{
			List = lista;
		}

		public ParameterListModel()
		{
		}

		public List<T> List { get; set; }
	}

	public class ReturnListModel<T> : IReturnModel where T : class
	{
		private int _errCode;

		public ReturnListModel()
		{
			// Creates ListConfig eagerly, which instantiates a T filter; List itself stays null.
			ListConfig = new ListConfigModel<T>();
			IsError = false;
		}

		public bool IsError { get; set; }

		public int ErrCode
		{
			get
			{
				return _errCode;
			}

			set
			{
				_errCode = value;
				IsError = value != 0;
			}
		}

		public string Message { get; set; }

		public List<T> List { get; set; }

		public ListConfigModel<T> ListConfig { get; set; }
	}
}
