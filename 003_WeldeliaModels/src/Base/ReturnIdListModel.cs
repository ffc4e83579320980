/*
 * Result wrapper for a call that returns a list of ids, with an error flag, a code and a message.
 */
using System.Collections.Generic;

namespace Weldelia.Models.Base
{
    public class ReturnIdListModel : IReturnModel
    {
        private int _errCode;

        public ReturnIdListModel()
        {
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
                // A nonzero code marks the result as an error.
                IsError = value != 0;
            }
        }

        public string Message { get; set; }

        /// <summary>
        /// Not initialized, so it is null until assigned.
        /// </summary>
        public List<long> List { get; set; }
    }
}
