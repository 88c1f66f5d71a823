/*
 * Carries one card record as the server returns it in JSON, read through Newtonsoft.Json, and
 * turns it into a multi-line Russian summary for display. The status fields are integers rather
 * than booleans, and only the value 1 counts as set.
 */
using Newtonsoft.Json;
using System;
using System.Text;

namespace LormeDor.Front.Plugins.Calteza.PosClient
{
    public class CscCard
    {
        [JsonProperty]
        public String Number { get; set; }

        /// <summary>
        /// Explicit names map the server's snake_case keys; the bare attributes keep the property
        /// name, which Newtonsoft matches without regard to case when reading.
        /// </summary>
        [JsonProperty("ref_card")]
        public Guid RefCard { get; set; }

        [JsonProperty]
        public int Blocked { get; set; }

        [JsonProperty("is_our")]
        public int IsOur { get; set; }

        [JsonProperty("is_bonus_allowed")]
        public int IsBonusAllowed { get; set; }

        [JsonProperty]
        public int Active { get; set; }

        [JsonProperty]
        public String Category { get; set; }

        [JsonProperty]
        public String Pin { get; set; }

        [JsonProperty]
        public decimal Value { get; set; }

        [JsonProperty("holder_name")]
        public string HolderName { get; set; }

        public override string ToString()
        {
            // Any value other than 1, such as 0 or 2, gets the negative wording.
            string activeStr = (Active == 1) ? "Активирована" : "Не активирована";
            string blockedStr = (Blocked == 1) ? "Заблокирована" : "Не заблокирована";
            string bonusAllowedStr = (IsBonusAllowed == 1) ? "Разрешена" : "Не разрешена";
            var cardInfo = new StringBuilder();
            cardInfo.AppendLine("Владелец: " + HolderName);
            cardInfo.AppendLine("Категория: " + Category);
            cardInfo.AppendLine("Статус активации: " + activeStr);
            cardInfo.AppendLine("Статус блокировки: " + blockedStr);
            cardInfo.AppendLine("Возможность оплаты: " + bonusAllowedStr);
            cardInfo.AppendLine($"Баланс: {Value}");

            return cardInfo.ToString();
        }
    }
}
