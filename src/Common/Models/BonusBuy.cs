using System;

namespace LormeDor.Front.Plugins.Calteza.Common.Models
{
    /// <summary>
    /// Body of a top-up added to an existing order.
    /// </summary>
    public class BonusBuy
    {
        public String Card { get; set; }

        public int BonusAmount { get; set; }
    }
}
