/*
 * One check-in record: its date, a day label and a week number.
 */
using System;

namespace QuariDex
{
    public class ParticipantAttendance
    {
        public DateTime CheckInDate { get; set; }
        public string Day { get; set; }
        public int WeekNumber { get; set; }
    }
}
