using System;

namespace LormeDor.Front.Plugins.Calteza.Common.Models
{
    /// <summary>
    /// Body of a payment of the order with the card's bonuses.
    /// </summary>
    public class LoyaltyPayment
    {
        public Guid OrderId { get; set; }

        public String Card { get; set; }

        public decimal Sum { get; set; }
    }
}
