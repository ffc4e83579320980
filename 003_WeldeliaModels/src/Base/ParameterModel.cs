/*
 * Defines small request wrappers, each holding one or two values for a call: a keyword, an id, a
 * list of ids, an integer, a date, a date range, or an id paired with a date or a message. Each
 * has a parameterless constructor that leaves the values at their defaults and one that sets them.
 * The file also declares an attribute with two boolean fields and no logic.
 */
using System;
using System.Collections.Generic;

namespace Weldelia.Models.Base
{
    public class ParameterStringModel
    {
        public ParameterStringModel(string keyword)
        {
            Keyword = keyword;
        }

        public ParameterStringModel()
        {
        }

        public string Keyword { get; set; }
    }

    public class ParameterIdModel
    {
        public ParameterIdModel(long id)
        {
            Id = id;
        }

        public ParameterIdModel()
        {
        }

        public long Id { get; set; }
    }

    public class ParameterIdsModel
    {
        public ParameterIdsModel(IList<long> ids)
        {
            // Stores the caller's list reference, so later changes to that list show through here;
            // null is accepted.
            Ids = ids;
        }

        public ParameterIdsModel()
        {
        }

        public IList<long> Ids { get; set; }
    }

    public class ParameterIntModel
    {
        public ParameterIntModel(int valor)
        {
            Valor = valor;
        }

        public ParameterIntModel()
        {
        }

        public int Valor { get; set; }
    }

    public class ParameterDateModel
    {
        public ParameterDateModel(DateTime? date)
        {
            Date = date;
        }

        public ParameterDateModel()
        {
        }

        public DateTime? Date { get; set; }
    }

	public class ParameterDateIntervalModel
	{
		/// <summary>
		/// Both dates are non-nullable; the parameterless constructor leaves each at
		/// DateTime.MinValue.
		/// </summary>
		public ParameterDateIntervalModel(DateTime dateStart, DateTime dateEnd)
		{
			DateStart = dateStart;
			DateEnd = dateEnd;
		}

		public ParameterDateIntervalModel()
		{
		}

		public DateTime DateStart { get; set; }
		public DateTime DateEnd { get; set; }
	}

    public class ParameterIdDateModel
    {
        /// <summary>
        /// The date may be omitted and then stays null.
        /// </summary>
        public ParameterIdDateModel(long id, DateTime? date = null)
        {
            Id = id;
            Date = date;
        }

        public ParameterIdDateModel()
        {
        }

        public long Id { get; set; }

        public DateTime? Date { get; set; }
    }

    public class ParameterIdStringModel
    {
        public ParameterIdStringModel(long id, string message)
        {
            Id = id;
            Message = message;
        }

        public ParameterIdStringModel()
        {
        }

        public long Id { get; set; }

        public string Message { get; set; }
    }

	public sealed class PreserveAttribute : Attribute
{
	    public bool AllMembers;
	    public bool Conditional;
}
}
