// Stand-in for the CSC loyalty server, which can't be had here. It serves only the routes that
// PosHttpClient calls, on http://localhost:9000 (the plug-in's Settings address), and works on an
// in-memory state loaded at start from cards.json beside it; nothing is written back.
using System.Text.Json;
using System.Text.Json.Serialization;

var cards = JsonSerializer.Deserialize<List<Card>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "cards.json")))!;
var boundCards = new Dictionary<Guid, Card>();
var orderTables = new Dictionary<Guid, Guid>();
var state = new object();

var builder = WebApplication.CreateBuilder(args);
// Names as written: «Message» in replies, the plug-in's property names in request bodies.
builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

app.MapGet("/service/ping", () => Results.Ok());

app.MapGet("/cards/{card}", (string card) =>
{
    lock (state)
    {
        var found = Find(card);
        return found is null ? Unknown(card) : Results.Json(found);
    }
});

app.MapGet("/orders/{orderId:guid}/bindcard/{card}", (Guid orderId, string card) =>
{
    lock (state)
    {
        var found = Find(card);
        if (found is null)
            return Unknown(card);
        boundCards[orderId] = found;
        return Results.Json(found);
    }
});

app.MapGet("/orders/{orderId:guid}/bindedcard", (Guid orderId) =>
{
    lock (state)
    {
        return boundCards.TryGetValue(orderId, out var card)
            ? Results.Json(card)
            : Reply($"К заказу {orderId} не привязана карта", StatusCodes.Status404NotFound);
    }
});

app.MapPut("/orders/{orderId:guid}/addbonus", (Guid orderId, BonusBuy buy) =>
    AddBonuses(buy.Card, buy.BonusAmount, orderId, Guid.Empty));

app.MapPost("/orders/bonusorder", (BonusBuyOrder buy) =>
    AddBonuses(buy.Card, buy.BonusAmount, null, buy.TableId));

app.MapPut("/orders/{orderId:guid}/addactivation", (Guid orderId, CardActivation activation) =>
    Activate(activation.Card, activation.RefCard, orderId, Guid.Empty));

app.MapPost("/orders/activationorder", (CardActivationOrder activation) =>
    Activate(activation.Card, activation.RefCard, null, activation.TableId));

app.MapPost("/orders/pay", (LoyaltyPayment payment) =>
{
    lock (state)
    {
        var card = Find(payment.Card);
        if (card is null)
            return Unknown(payment.Card);
        if (card.Blocked == 1)
            return Reply($"Карта {card.Number} заблокирована", StatusCodes.Status400BadRequest);
        if (card.IsBonusAllowed != 1)
            return Reply($"По карте {card.Number} оплата бонусами не разрешена", StatusCodes.Status400BadRequest);
        if (card.Value < payment.Sum)
            return Reply($"Недостаточно бонусов: на карте {card.Value}, к оплате {payment.Sum}", StatusCodes.Status400BadRequest);
        card.Value -= payment.Sum;
        return Reply($"Заказ {payment.OrderId} оплачен бонусами на {payment.Sum}. Остаток: {card.Value}");
    }
});

app.Run("http://localhost:9000");

// A card by its number or by its ref_card.
Card? Find(string? card) =>
    cards.FirstOrDefault(c => c.Number == card || (Guid.TryParse(card, out var refCard) && c.RefCard == refCard));

IResult Reply(string message, int statusCode = StatusCodes.Status200OK) =>
    Results.Json(new { Message = message }, statusCode: statusCode);

IResult Unknown(string? card) => Reply($"Карта {card} не найдена", StatusCodes.Status404NotFound);

// Without an order id a new order is opened at the table.
Guid OrderOf(Guid? orderId, Guid tableId)
{
    if (orderId is Guid existing)
        return existing;
    var opened = Guid.NewGuid();
    orderTables[opened] = tableId;
    return opened;
}

IResult AddBonuses(string? number, decimal amount, Guid? orderId, Guid tableId)
{
    lock (state)
    {
        var card = Find(number);
        if (card is null)
            return Unknown(number);
        card.Value += amount;
        return Reply($"Карта {card.Number} пополнена на {amount} бонусов в заказе {OrderOf(orderId, tableId)}. Баланс: {card.Value}");
    }
}

IResult Activate(string? number, Guid refCard, Guid? orderId, Guid tableId)
{
    lock (state)
    {
        var card = Find(number) ?? Find(refCard.ToString());
        if (card is null)
            return Unknown(number);
        if (card.Active == 1)
            return Reply($"Карта {card.Number} уже активирована", StatusCodes.Status400BadRequest);
        card.Active = 1;
        return Reply($"Карта {card.Number} активирована в заказе {OrderOf(orderId, tableId)}");
    }
}

/// <summary>
/// A card in the shape the plug-in's CscCard reads.
/// </summary>
internal sealed class Card
{
    [JsonPropertyName("number")] public string Number { get; set; } = "";
    [JsonPropertyName("ref_card")] public Guid RefCard { get; set; }
    [JsonPropertyName("blocked")] public int Blocked { get; set; }
    [JsonPropertyName("is_our")] public int IsOur { get; set; }
    [JsonPropertyName("is_bonus_allowed")] public int IsBonusAllowed { get; set; }
    [JsonPropertyName("active")] public int Active { get; set; }
    [JsonPropertyName("category")] public string? Category { get; set; }
    [JsonPropertyName("pin")] public string? Pin { get; set; }
    [JsonPropertyName("value")] public decimal Value { get; set; }
    [JsonPropertyName("holder_name")] public string? HolderName { get; set; }
}

internal sealed record BonusBuy(string? Card, decimal BonusAmount);

internal sealed record BonusBuyOrder(string? Card, decimal BonusAmount, Guid TableId);

internal sealed record CardActivation(string? Card, Guid RefCard);

internal sealed record CardActivationOrder(string? Card, Guid RefCard, Guid TableId);

internal sealed record LoyaltyPayment(Guid OrderId, string? Card, decimal Sum);
