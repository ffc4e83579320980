/*
 * Pairs an Entity of type T with ErrCode, Message and a server time.
 */
using System;

namespace Weldelia.Models.Base
{
    /// <summary>
    /// Result wrapper for one object; assigning ErrCode keeps IsError in step.
    /// </summary>
    public class ReturnModel<T> : IReturnModel
    {
        private int _errCode;
        private DateTime? _datetimeServer;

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
                // Any nonzero code, negative included, sets IsError, and 0 clears it; IsError
                // keeps its own setter, so a later direct assignment wins.
                IsError = (value != 0);
            }
        }

        public T Entity { get; set; }

        public DateTime DateTimeServer
        {
            get
            {
                // Until a value is assigned, each read gives a fresh UtcNow, so two reads can
                // differ; once set, it cannot return to null.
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
