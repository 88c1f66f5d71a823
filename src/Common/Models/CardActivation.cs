using System;

namespace LormeDor.Front.Plugins.Calteza.Common.Models
{
    /// <summary>
    /// Body of a card activation added to an existing order.
    /// </summary>
    public class CardActivation
    {
        public String Card { get; set; }

        public Guid RefCard { get; set; }
    }
}
