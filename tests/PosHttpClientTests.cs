/*
 * Runs each PosHttpClient call against a LoyaltyServerListener that gives one fixed status and
 * body to every request. Each test then checks three things: the method and path that were
 * recorded, the JSON body the client sent, and how the reply was mapped. A reply can map to a
 * card, a message text, null on 404, false when nothing answers, or a
 * CscServerUnavailableException or PosException on an error status. Every listener binds the one
 * Settings address, so each is disposed before the next one starts.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using LormeDor.Front.Plugins.Calteza.Common.Models;
using LormeDor.Front.Plugins.Calteza.PosClient;
using Newtonsoft.Json.Linq;
using Xunit;

// The listener takes the one Settings address, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LormeDor.Front.Plugins.Calteza.Tests
{
    /// <summary>
    /// The loyalty calls the button flows make, through PosHttpClient as the plug-in creates it.
    /// </summary>
    public class PosHttpClientTests
    {
        /// <summary>
        /// This single card reply serves every lookup and binding test. Its is_bonus_allowed is 2
        /// rather than 1, and its value has a fraction so that the decimal mapping is checked.
        /// </summary>
        private const string CardJson = "{\"number\":\"7700100001\",\"ref_card\":\"3f2b6c1e-8d4a-4b7e-9c21-5a6d7e8f9012\"," +
            "\"blocked\":0,\"is_our\":1,\"is_bonus_allowed\":2,\"active\":1,\"category\":\"Золотая\",\"pin\":\"1234\"," +
            "\"value\":500.5,\"holder_name\":\"Иванов Иван\"}";
        /// <summary>
        /// Calls that return a message are expected to give back only this Message text, not the
        /// whole JSON.
        /// </summary>
        private const string Message = "{\"Message\":\"Готово\"}";
        /// <summary>
        /// This equals the ref_card in CardJson, so a card mapped from that reply can be compared
        /// with it.
        /// </summary>
        private static readonly Guid RefCard = Guid.Parse("3f2b6c1e-8d4a-4b7e-9c21-5a6d7e8f9012");
        private static readonly Guid OrderId = Guid.Parse("11111111-2222-3333-4444-555555555555");
        private static readonly Guid TableId = Guid.Parse("66666666-7777-8888-9999-000000000000");

        /// <summary>
        /// xUnit creates a new instance of the class for each test, so every test gets a fresh
        /// client.
        /// </summary>
        private readonly PosHttpClient _client = new PosHttpClient();

        [Fact]
        public async Task CardInfoByNumberAndByGuidReturnsTheMappedCard()
        {
            using (var server = new LoyaltyServerListener(HttpStatusCode.OK, CardJson))
            {
                var byNumber = await _client.GetCardInfo("7700100001");
                var byGuid = await _client.GetCardInfo(RefCard);

                // The string overload and the Guid overload both go to the /cards route, and the
                // Guid appears in its default hyphenated form.
                Assert.Equal(new[] { "GET /cards/7700100001", $"GET /cards/{RefCard}" }, server.Requests);
                // The listener gives the same body to both calls, so the lookup by Guid also maps
                // to the number in CardJson.
                Assert.Equal("7700100001", byGuid.Number);
                Assert.Equal(RefCard, byNumber.RefCard);
                Assert.Equal("Иванов Иван", byNumber.HolderName);
                Assert.Equal(1, byNumber.IsOur);
                Assert.Equal(500.5m, byNumber.Value);
                // Only a flag equal to 1 counts as set.
                var text = byNumber.ToString();
                Assert.Contains("Статус активации: Активирована", text);
                Assert.Contains("Статус блокировки: Не заблокирована", text);
                Assert.Contains("Возможность оплаты: Не разрешена", text);
            }
        }

        [Fact]
        public async Task ActivationInNewAndExistingOrderSendsTheCardAndReturnsTheMessage()
        {
            using (var server = new LoyaltyServerListener(HttpStatusCode.OK, Message))
            {
                var created = await _client.CreateCardActivationOrder(
                    new CardActivationOrder { Card = "7700100002", RefCard = RefCard, TableId = TableId });
                // LastBody is overwritten by the next request, so each body is parsed right after
                // its own call.
                var createdBody = JObject.Parse(server.LastBody);
                var added = await _client.AddCardActivationToOrder(
                    new CardActivation { Card = "7700100002", RefCard = RefCard }, OrderId);
                var addedBody = JObject.Parse(server.LastBody);

                Assert.Equal(new[] { "POST /orders/activationorder", $"PUT /orders/{OrderId}/addactivation" }, server.Requests);
                // The body uses the model's property names as written, such as TableId.
                Assert.Equal(TableId, (Guid)createdBody["TableId"]);
                Assert.Equal("7700100002", (string)addedBody["Card"]);
                Assert.Equal(RefCard, (Guid)addedBody["RefCard"]);
                Assert.Equal("Готово", created);
                Assert.Equal("Готово", added);
            }
        }

        [Fact]
        public async Task TopUpInNewAndExistingOrderSendsTheAmountAndReturnsTheMessage()
        {
            using (var server = new LoyaltyServerListener(HttpStatusCode.OK, Message))
            {
                var created = await _client.CreateBonusBuyOrder(
                    new BonusBuyOrder { Card = "7700100001", BonusAmount = 150, TableId = TableId });
                var createdBody = JObject.Parse(server.LastBody);
                var added = await _client.AddBonusBuyToOrder(new BonusBuy { Card = "7700100001", BonusAmount = 70 }, OrderId);
                var addedBody = JObject.Parse(server.LastBody);

                Assert.Equal(new[] { "POST /orders/bonusorder", $"PUT /orders/{OrderId}/addbonus" }, server.Requests);
                // The amounts 150 and 70 differ, so each body can be matched to the call that sent
                // it.
                Assert.Equal(150, (int)createdBody["BonusAmount"]);
                Assert.Equal(TableId, (Guid)createdBody["TableId"]);
                Assert.Equal(70, (int)addedBody["BonusAmount"]);
                Assert.Equal("7700100001", (string)addedBody["Card"]);
                Assert.Equal("Готово", created);
                Assert.Equal("Готово", added);
            }
        }

        [Fact]
        public async Task BindingByGuidAndByNumberReturnsTheCard()
        {
            using (var server = new LoyaltyServerListener(HttpStatusCode.OK, CardJson))
            {
                // The Guid overload and the string overload both go to the bindcard route for the
                // same order.
                var byGuid = await _client.BindCardToOrder(OrderId, RefCard);
                var byNumber = await _client.BindCardToOrder(OrderId, "7700100001");

                Assert.Equal(new[]
                {
                    $"GET /orders/{OrderId}/bindcard/{RefCard}",
                    $"GET /orders/{OrderId}/bindcard/7700100001"
                }, server.Requests);
                Assert.Equal(RefCard, byGuid.RefCard);
                Assert.Equal("7700100001", byNumber.Number);
            }
        }

        [Fact]
        public async Task PayOrderSendsThePaymentAndReturnsTheMessage()
        {
            using (var server = new LoyaltyServerListener(HttpStatusCode.OK, Message))
            {
                // A fractional Sum checks that the decimal is sent without rounding.
                var result = await _client.PayOrder(new LoyaltyPayment { OrderId = OrderId, Card = "7700100001", Sum = 99.5m });

                Assert.Equal(new[] { "POST /orders/pay" }, server.Requests);
                var body = JObject.Parse(server.LastBody);
                Assert.Equal(OrderId, (Guid)body["OrderId"]);
                Assert.Equal(99.5m, (decimal)body["Sum"]);
                Assert.Equal("Готово", result);
            }
        }

        [Fact]
        public async Task BoundCardIsReturnedAndNotFoundIsNull()
        {
            using (var server = new LoyaltyServerListener(HttpStatusCode.OK, CardJson))
            {
                // A 200 reply maps to the bound card.
                Assert.Equal("7700100001", (await _client.GetBindedCardByOrder(OrderId)).Number);
                Assert.Equal(new[] { $"GET /orders/{OrderId}/bindedcard" }, server.Requests);
            }
            // The first listener is already disposed, so this one can take the address and answers
            // 404, which the client gives as null rather than as an exception.
            using (new LoyaltyServerListener(HttpStatusCode.NotFound))
            {
                Assert.Null(await _client.GetBindedCardByOrder(OrderId));
            }
        }

        [Fact]
        public async Task PingIsTrueOnSuccessAndFalseWhenNothingAnswers()
        {
            using (var server = new LoyaltyServerListener(HttpStatusCode.OK))
            {
                Assert.True(await _client.Ping());
                Assert.Equal(new[] { "GET /service/ping" }, server.Requests);
            }
            // Outside the using block the listener is closed, so nothing answers and Ping returns
            // false instead of throwing.
            Assert.False(await _client.Ping());
        }

        [Fact]
        public async Task UnavailableServerRaisesCscServerUnavailableException()
        {
            using (new LoyaltyServerListener(HttpStatusCode.ServiceUnavailable, Message))
            {
                // A 503 reply gives CscServerUnavailableException, the type that
                // HandleAggregateExceptionFromPos shows as its fixed unavailable text.
                await Assert.ThrowsAsync<CscServerUnavailableException>(() => _client.BindCardToOrder(OrderId, RefCard));
            }
        }

        [Fact]
        public async Task RejectedRequestRaisesPosExceptionWithTheServerMessage()
        {
            using (new LoyaltyServerListener(HttpStatusCode.BadRequest, "{\"Message\":\"Карта уже активирована\"}"))
            {
                var error = await Assert.ThrowsAsync<PosException>(
                    () => _client.AddCardActivationToOrder(new CardActivation { Card = "7700100001" }, OrderId));
                // The exception's Message is the Message field of the reply body.
                Assert.Equal("Карта уже активирована", error.Message);
            }
        }

        [Fact]
        public async Task UnknownCardInfoIsNull()
        {
            using (new LoyaltyServerListener(HttpStatusCode.NotFound))
            {
                // A 404 with an empty body gives null for an unknown card.
                Assert.Null(await _client.GetCardInfo("0000"));
            }
        }
    }
}
