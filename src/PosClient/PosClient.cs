/*
 * Talks to the card server over HTTP with JSON bodies: binding cards to orders, adding and
 * creating bonus purchases and card activations, paying, looking up cards and pinging. Each
 * request method but Ping takes the same path: send, read the body as text, turn a 503 into
 * CscServerUnavailableException, turn any other failure into PosException carrying the server's
 * message, else return a deserialized CscCard or the message text. The lookups return null on 404
 * instead of throwing. Base address, timeout and Accept header are set once in the constructor and
 * shared by all calls.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Text;
using LormeDor.Front.Plugins.Calteza.Common.Models;

namespace LormeDor.Front.Plugins.Calteza.PosClient
{
    /// <summary>
    /// Shape of the server's message body; only this field is read, from error replies and, for the
    /// order methods, from success replies too.
    /// </summary>
    public class PosResponse
    {
        public String Message { get; set; }
    }

    /// <summary>
    /// Carries the message field of a non-success reply other than 503.
    /// </summary>
    public class PosException : Exception
    {
        public PosException(string message) : base(message)
        {
        }
    }

    internal class PosHttpClient : HttpClient
    {
        public PosHttpClient()
        {
            // Requests use relative paths that resolve against this base; with a base of only
            // scheme and host, orders/{orderId}/bindcard/{card} becomes
            // /orders/{orderId}/bindcard/{card} on that host.
            BaseAddress = new Uri(Properties.Settings.Default.PosServerAdress);
            // The setting's default of 20000 gives a 20-second limit per request; when it runs out
            // HttpClient throws TaskCanceledException, which the request methods let through and
            // only Ping swallows.
            Timeout = TimeSpan.FromMilliseconds(Properties.Settings.Default.TimeoutMilliseconds);
            DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }
        
        /// <summary>
        /// Binds a card given by its number and returns the card the server sends back; a 404 is
        /// not special-cased, so it ends in PosException like any other failure.
        /// </summary>
        public async Task<CscCard> BindCardToOrder(Guid orderId, String card)
        {
            HttpResponseMessage response = await GetAsync($"orders/{orderId}/bindcard/{card}");
            // The body is read before any status check so both the error and the success branch
            // can use it.
            var content = await response.Content.ReadAsStringAsync();
            // 503 is tested first because it is not a success code and would otherwise reach the
            // error branch and be parsed as a message body.
            if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
            {
                throw new CscServerUnavailableException();
            }
            if (!response.IsSuccessStatusCode)
            {
                String bodyMessage = JsonConvert.DeserializeObject<PosResponse>(content).Message;
                throw new PosException(bodyMessage);
            }
            return JsonConvert.DeserializeObject<CscCard>(content);
        }

        /// <summary>
        /// Same request as the string overload, but the card is given by its Guid, which formats as
        /// 32 hex digits with hyphens in groups of 8-4-4-4-12.
        /// </summary>
        public async Task<CscCard> BindCardToOrder(Guid orderId, Guid cardId)
        {
            HttpResponseMessage response = await GetAsync($"orders/{orderId}/bindcard/{cardId}");
            var content = await response.Content.ReadAsStringAsync();
            if(response.StatusCode == HttpStatusCode.ServiceUnavailable)
            {
                throw new CscServerUnavailableException();
            }
            if (!response.IsSuccessStatusCode)
            {
                String bodyMessage = JsonConvert.DeserializeObject<PosResponse>(content).Message;
                throw new PosException(bodyMessage);
            }
            else
            {
                return JsonConvert.DeserializeObject<CscCard>(content);
            }
        }

        /// <summary>
        /// Sends the bonus purchase as the JSON body of a PUT and returns the server's message text
        /// on success.
        /// </summary>
        public async Task<String> AddBonusBuyToOrder(BonusBuy bonusBuy, Guid orderId)
        {
            String body = JsonConvert.SerializeObject(bonusBuy);
            HttpResponseMessage response = await PutAsync($"orders/{orderId}/addbonus", new StringContent(body, Encoding.UTF8, "application/json"));
            var content = await response.Content.ReadAsStringAsync();
            if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
            {
                throw new CscServerUnavailableException();
            }
            // Unlike the card methods, the message is parsed before the status check because it is
            // the result on success as well as the error text on failure.
            String bodyMessage = JsonConvert.DeserializeObject<PosResponse>(content).Message;
            
            if (!response.IsSuccessStatusCode)
            {
                throw new PosException(bodyMessage);
            }
            return bodyMessage;
        }

        /// <summary>
        /// Same flow as AddBonusBuyToOrder, for a card activation added to an existing order.
        /// </summary>
        public async Task<String> AddCardActivationToOrder(CardActivation cardActivation, Guid orderId)
        {
            String body = JsonConvert.SerializeObject(cardActivation);
            HttpResponseMessage response = await PutAsync($"orders/{orderId}/addactivation", new StringContent(body, Encoding.UTF8, "application/json"));
            var content = await response.Content.ReadAsStringAsync();
            if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
            {
                throw new CscServerUnavailableException();
            }
            String bodyMessage = JsonConvert.DeserializeObject<PosResponse>(content).Message;

            if (!response.IsSuccessStatusCode)
            {
                throw new PosException(bodyMessage);
            }
            return bodyMessage;
        }

        /// <summary>
        /// Creates a new bonus-purchase order with a POST; the server's message text is the only
        /// result returned.
        /// </summary>
        public async Task<String> CreateBonusBuyOrder(BonusBuyOrder bonusBuyOrder)
        {
            String body = JsonConvert.SerializeObject(bonusBuyOrder);
            HttpResponseMessage response = await PostAsync("orders/bonusorder", new StringContent(body, Encoding.UTF8, "application/json"));
            var content = await response.Content.ReadAsStringAsync();
            if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
            {
                throw new CscServerUnavailableException();
            }
            String bodyMessage = JsonConvert.DeserializeObject<PosResponse>(content).Message;

            if (!response.IsSuccessStatusCode)
            {
                throw new PosException(bodyMessage);
            }
            return bodyMessage;
        }

        /// <summary>
        /// Activation counterpart of CreateBonusBuyOrder, posted to its own endpoint.
        /// </summary>
        public async Task<String> CreateCardActivationOrder(CardActivationOrder cardActivationOrder)
        {
            String body = JsonConvert.SerializeObject(cardActivationOrder);
            HttpResponseMessage response = await PostAsync("orders/activationorder", new StringContent(body, Encoding.UTF8, "application/json"));
            var content = await response.Content.ReadAsStringAsync();
            if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
            {
                throw new CscServerUnavailableException();
            }
            String bodyMessage = JsonConvert.DeserializeObject<PosResponse>(content).Message;

            if (!response.IsSuccessStatusCode)
            {
                throw new PosException(bodyMessage);
            }
            return bodyMessage;
        }

        /// <summary>
        /// Posts the loyalty payment; success yields the server's message, failure a PosException
        /// with it.
        /// </summary>
        public async Task<String> PayOrder(LoyaltyPayment loyaltyPayment)
        {
            String body = JsonConvert.SerializeObject(loyaltyPayment);
            HttpResponseMessage response = await PostAsync("orders/pay", new StringContent(body, Encoding.UTF8, "application/json"));
            var content = await response.Content.ReadAsStringAsync();
            if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
            {
                throw new CscServerUnavailableException();
            }
            String bodyMessage = JsonConvert.DeserializeObject<PosResponse>(content).Message;
            if (!response.IsSuccessStatusCode)
            {
                throw new PosException(bodyMessage);
            }
            return bodyMessage;
        }

        /// <summary>
        /// Looks up a card by number; a 404 yields null, so callers must check for null before use.
        /// </summary>
        public async Task<CscCard> GetCardInfo(String card)
        {
            HttpResponseMessage response = await GetAsync($"cards/{card}");
            // Tested before reading the body, so a 404 reply never has its content parsed.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            var content = await response.Content.ReadAsStringAsync();
            if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
            {
                throw new CscServerUnavailableException();
            }
            if (!response.IsSuccessStatusCode)
            {
                String bodyMessage = JsonConvert.DeserializeObject<PosResponse>(content).Message;
                throw new PosException(bodyMessage);
            }
            return JsonConvert.DeserializeObject<CscCard>(content);
        }

        /// <summary>
        /// Guid overload of the lookup, with the same null-on-404 rule.
        /// </summary>
        public async Task<CscCard> GetCardInfo(Guid card)
        {
            HttpResponseMessage response = await GetAsync($"cards/{card}");
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            var content = await response.Content.ReadAsStringAsync();
            if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
            {
                throw new CscServerUnavailableException();
            }
            if (!response.IsSuccessStatusCode)
            {
                String bodyMessage = JsonConvert.DeserializeObject<PosResponse>(content).Message;
                throw new PosException(bodyMessage);
            }
            return JsonConvert.DeserializeObject<CscCard>(content);
        }

        /// <summary>
        /// Returns the card bound to the order, or null when the server answers 404.
        /// </summary>
        public async Task<CscCard> GetBindedCardByOrder(Guid orderId)
        {
            HttpResponseMessage response = await GetAsync($"orders/{orderId}/bindedcard");
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            var content = await response.Content.ReadAsStringAsync();
            if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
            {
                throw new CscServerUnavailableException();
            }
            if (!response.IsSuccessStatusCode)
            {
                String bodyMessage = JsonConvert.DeserializeObject<PosResponse>(content).Message;
                throw new PosException(bodyMessage);
            }
            return JsonConvert.DeserializeObject<CscCard>(content);
        }

        /// <summary>
        /// Reports reachability as a plain flag: any non-success status, 503 included, gives false.
        /// </summary>
        public async Task<Boolean> Ping()
        {
            try
            {
                HttpResponseMessage response = await GetAsync("service/ping");
                return response.IsSuccessStatusCode;
            }
            catch
            {
                // Network errors and timeouts land here too, so Ping never throws.
                return false;
            }
        }


    }
}
