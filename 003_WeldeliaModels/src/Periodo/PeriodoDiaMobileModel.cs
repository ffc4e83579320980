/*
 * Stores one weekday time window, start and end as TimeSpan, belonging to the period given by
 * PeriodoId.
 */
using System;
using System.Runtime.Serialization;
using SQLite.Net.Attributes;

namespace Weldelia.Models.Periodo
{
    [DataContract( Name = "PeriodoDiaMobileModel" )]
    public class PeriodoDiaMobileModel
    {
        /// <summary>
        /// [Ignore] keeps Id out of the SQLite table while [DataMember] still serializes it.
        /// </summary>
        [Ignore]
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public long PeriodoId { get; set; }

        [DataMember]
        public DayOfWeek Dia { get; set; }

        [DataMember]
        public TimeSpan HoraInicial { get; set; }

        [DataMember]
        public TimeSpan HoraFinal { get; set; }
    }
}
