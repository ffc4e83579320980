/*
 * Result wrapper for a call that returns one id, with an error flag, a code, a message and a
 * server time that falls back to the current UTC time while unset.
 */
using System;

namespace Weldelia.Models.Base
{
	public class ReturnIdModel : IReturnModel
	{
		private int _errCode;
		private DateTime? _datetimeServer;

		public ReturnIdModel()
		{
			Id = 0;
			IsError = false;
		}

		public ReturnIdModel(long id)
		{
			IsError = false;
			Id = id;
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
				// Any nonzero code sets IsError; zero clears it.
				IsError = (value != 0);
			}
		}

		public long Id { get; set; }

		public DateTime DateTimeServer
		{
			get
			{
				if (_datetimeServer == null)
					return DateTime.UtcNow;

				return _datetimeServer.GetValueOrDefault();
			}

			set
			{
				_datetimeServer = value;
			}
		}

		public string Message { get; set; }
	}
}
