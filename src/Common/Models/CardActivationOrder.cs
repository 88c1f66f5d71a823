using System;

namespace LormeDor.Front.Plugins.Calteza.Common.Models
{
    /// <summary>
    /// Body of a card activation that opens a new order at the table.
    /// </summary>
    public class CardActivationOrder
    {
        public String Card { get; set; }

        public Guid RefCard { get; set; }

        public Guid TableId { get; set; }
    }
}
