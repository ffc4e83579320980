/*
 * Result wrapper for a boolean call outcome, carrying an error flag, an error code, a message and
 * a server time.
 */
using System;

namespace Weldelia.Models.Base
{
    public class ReturnBooleanModel : IReturnModel
    {
        private int _errCode;
        private DateTime? _datetimeServer;

        public ReturnBooleanModel()
        {
            Result = false;
            IsError = false;
        }

        public ReturnBooleanModel(bool r)
        {
            IsError = false;
            Result = r;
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
                // Setting ErrCode recomputes IsError: 5 makes it true and 0 clears it. Assigning
                // IsError directly leaves ErrCode untouched.
                IsError = (value != 0);
            }
        }

        public bool Result { get; set; }

        public DateTime DateTimeServer
        {
            get
            {
                // Until a value is assigned, each read returns the current UTC time, so two reads
                // can differ.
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
