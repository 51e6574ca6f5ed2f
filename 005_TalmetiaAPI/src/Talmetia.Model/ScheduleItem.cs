using System;
using System.Collections.Generic;

namespace Talmetia.Model
{
    /// <summary>
    /// A bookable time of a playground's schedule, with its orders.
    /// </summary>
    public class ScheduleItem
    {
        public ulong? BookingSessionId { get; set; }
        public DateTime BookingSessionDate { get; set; }
        public string BookingSessionTime { get; set; }
        public long PlaygroundId { get; set; }
        public long AvailablePersons { get; set; }
        public long Price { get; set; }
        public bool IsPartialPaymentAvailable { get; set; }
        public string PrepaidAmountPercentage { get; set; }
        public List<Order> Orders { get; set; }
    }

    public class Order
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Persons { get; set; }
        public int OrderType { get; set; }
        public int Status { get; set; }
        public OrderGame Game { get; set; }
    }

    public class OrderGame
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// The schedule of a location (obsolete request; nothing reads it).
    /// </summary>
    public class Schedule
    {
    }
}
