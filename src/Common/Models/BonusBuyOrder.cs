using System;

namespace LormeDor.Front.Plugins.Calteza.Common.Models
{
    /// <summary>
    /// Body of a top-up that opens a new order at the table.
    /// </summary>
    public class BonusBuyOrder
    {
        public String Card { get; set; }

        public int BonusAmount { get; set; }

        public Guid TableId { get; set; }
    }
}
