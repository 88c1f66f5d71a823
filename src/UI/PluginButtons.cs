/*
 * Adds four operator buttons to the POS front and runs their loyalty-card flows: showing a card's
 * data, activating it, topping up its bonuses and binding it to an order. Every flow starts in
 * ReadCardFromAnyDevice. It asks for a reading method, lets ReadCard fill _currentCardNumber or
 * _currentCardGuid from a magnetic track, the keyboard listener's QR events or a webcam scan, then
 * looks the card up over HTTP and stores it in _currentCard. The flows then pick an order or a
 * table through chooser popups and send the request with the HTTP client, blocking on each task's
 * Result and reporting any AggregateException before rethrowing. Cancelling any chooser popup ends
 * the flow with an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LormeDor.Devices.CscKeyboardListener;
using LormeDor.Front.Plugins.Calteza.Common;
using Resto.Front.Api.V5;
using Resto.Front.Api.V5.Data.Orders;
using Resto.Front.Api.V5.Data.View;
using Resto.Front.Api.V5.UI;

namespace LormeDor.Front.Plugins.Calteza.UI
{
    /// <summary>
    /// Card state lives in fields that all four flows share, so two flows running at once on one
    /// instance would overwrite each other's card; the keyboard listener passed in is disposed
    /// together with this object.
    /// </summary>
    internal sealed class PluginButtons: IDisposable
    {
        /// <summary>
        /// Scanner input source; its QR events are subscribed only while a scanner read is waiting.
        /// </summary>
        private readonly CscKeyboardListener _keyboardListener;
        private readonly PosClient.PosHttpClient _httpClient = new PosClient.PosHttpClient();
        /// <summary>
        /// Auto-reset, so each signal releases exactly one wait; it is reset before each scanner read
        /// so a signal left over from an earlier scan does not satisfy the next wait.
        /// </summary>
        private readonly AutoResetEvent _qrReceived = new AutoResetEvent(false);
        /// <summary>
        /// Holds the four registrations returned by AddButton so that Dispose removes them
        /// together.
        /// </summary>
        private readonly System.Reactive.Disposables.CompositeDisposable _subscriptions;
        /// <summary>
        /// Last card found by ReadCardFromAnyDevice; each flow checks it for null right after the
        /// read to decide whether to go on, and it is set to null when nothing was read or the
        /// lookup found nothing.
        /// </summary>
        private PosClient.CscCard _currentCard;
        /// <summary>
        /// Raw result of a read, written by ReadCard or the listener's event handlers; Guid.Empty
        /// here and null in _currentCardNumber mean nothing was read, and ReadCardFromAnyDevice
        /// clears both after each lookup.
        /// </summary>
        private Guid _currentCardGuid;
        /// <summary>
        /// When this is set, the lookup uses it and ignores _currentCardGuid.
        /// </summary>
        private string _currentCardNumber;

        /// <summary>
        /// A null listener is rejected up front because Dispose and the scanner path use it without
        /// checks; building a Button does not show it, only the AddButton call registers it.
        /// </summary>
        public PluginButtons(CscKeyboardListener keyboardListener)
        {
            if (keyboardListener == null)
                throw new ArgumentNullException(nameof(keyboardListener));
            _keyboardListener = keyboardListener;
            var cardInfoBtn = new Button("Информация о карте CSC", GetCardInfo);
            var cardActivationBtn = new Button("Активация карты CSC", CardActivation);
            var cardBonusesBtn = new Button("Пополнение карты CSC", CardBonuses);
            var bindCardBtn = new Button("Привязка карты к заказу", BindCardToOrder);
            _subscriptions = new System.Reactive.Disposables.CompositeDisposable();
            _subscriptions.Add(PluginContext.Integration.AddButton(cardInfoBtn));
            _subscriptions.Add(PluginContext.Integration.AddButton(cardActivationBtn));
            _subscriptions.Add(PluginContext.Integration.AddButton(bindCardBtn));
            _subscriptions.Add(PluginContext.Integration.AddButton(cardBonusesBtn));
        }


        /// <summary>
        /// Removes the registered buttons first, then disposes the listener this instance took in
        /// its constructor.
        /// </summary>
        public void Dispose()
        {
            _subscriptions?.Dispose();
            _keyboardListener.Dispose();
        }

        /// <summary>
        /// Reads a card, lets the user pick an order with status New or Bill, and asks the POS
        /// server to bind the card's RefCard to it; the server's reply value is discarded and a
        /// fixed success message is shown instead.
        /// </summary>
        private void BindCardToOrder(IViewManager viewManager, IReceiptPrinter printer, IProgressBar progressBar)
        {
            PluginContext.Log.Info("Начата привязка карты к заказу(через меню доп)");
            ReadCardFromAnyDevice(viewManager, progressBar);
            if (_currentCard == null)
            {
                PluginContext.Log.Warn("Пользователь не считал карту.");
                return;
            }
            // Passing true widens the list to billed orders, unlike the top-up and activation
            // flows, which offer New orders only.
            var orderId = ChooseOrder(viewManager,true);
            try
            {
                // Result blocks until the request finishes and wraps any failure in
                // AggregateException, which is why the catch below targets that type.
                _ = _httpClient.BindCardToOrder(orderId, _currentCard.RefCard).Result;
                UiCaller.ShowMessageBox("Карта успешно привязана к заказу");
                PluginContext.Log.Info($"Карта {_currentCard.Number} успешно привязана к заказу {PluginContext.Operations.GetOrderById(orderId).Number}");
            }
            catch (AggregateException ex)
            {
                ex.HandleAggregateExceptionFromPos();
                PluginContext.Log.Error("Ошибка привязки карты через меню доп", ex);
                throw;
            }
        }

        /// <summary>
        /// Tops up bonuses either by creating a new order at a chosen table or by adding the
        /// purchase to an existing New order; both branches send the typed amount with the card
        /// number, not its RefCard, and show the server's reply text.
        /// </summary>
        private void CardBonuses(IViewManager viewManager, IReceiptPrinter receiptPrinter, IProgressBar progressBar)
        {
            PluginContext.Log.Info("Начато пополнение карты");
            ReadCardFromAnyDevice(viewManager, progressBar);
            if (_currentCard == null)
            {
                PluginContext.Log.Info("Пользователь не считал карту");
                return;
            }
            
            var orderType = ChooseOrderType(viewManager);
            switch (orderType)
            {
                case OrderType.New:
                {
                    PluginContext.Log.Info("Создается новый заказ");
                    // The table is chosen before the amount is asked for, so a missing table stops
                    // the flow before the bonus prompt opens.
                    var tableId = ChooseTable(viewManager);
                    var bonusInput =
                        viewManager.ShowInputPopup("Введите количество бонусов для пополнения.", InputTypes.Number) as
                            INumberInputResult;
                    var order = new Common.Models.BonusBuyOrder()
                    {
                        BonusAmount = bonusInput.Number,
                        Card = _currentCard.Number,
                        TableId = tableId
                    };
                    try
                    {
                        var resultMessage = _httpClient.CreateBonusBuyOrder(order).Result;
                        UiCaller.ShowMessageBox(resultMessage);
                        PluginContext.Log.Info("Ответ от pos:" + resultMessage);
                    }
                    catch (AggregateException ex)
                    {
                        ex.HandleAggregateExceptionFromPos();
                        PluginContext.Log.Error("Ошибка создания заказа для пополнения", ex);
                        throw;
                    }
                    break;
                }
                case OrderType.Existing:
                    PluginContext.Log.Info("Бонусы добавляются в существующий заказ");
                    var orderId = ChooseOrder(viewManager);
                    PluginContext.Log.Info($"Выбран заказ №{PluginContext.Operations.GetOrderById(orderId).Number}");
                    var bonusesInput =
                        viewManager.ShowInputPopup("Введите количество бонусов для пополнения.", InputTypes.Number) as
                            INumberInputResult;
                    var buy = new Common.Models.BonusBuy()
                    {
                        BonusAmount = bonusesInput.Number,
                        Card = _currentCard.Number
                    };
                    try
                    {
                        var resultMessage = _httpClient.AddBonusBuyToOrder(buy, orderId).Result;
                        UiCaller.ShowMessageBox(resultMessage);
                        PluginContext.Log.Info("Ответ от pos:" + resultMessage);
                    }
                    catch (AggregateException ex)
                    {
                        ex.HandleAggregateExceptionFromPos();
                        PluginContext.Log.Error("Ошибка изменения заказа для пополнения", ex);
                        throw;
                    }

                    break;
                default:
                    // ChooseOrderType returns only New or Existing, so current callers do not
                    // reach this branch.
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Returns the Id of the picked order; the display strings and orders come from the same
        /// filtered list in the same order, so picking the third entry returns orders[2].Id.
        /// </summary>
        private Guid ChooseOrder(IViewManager viewManager, bool includeBilledOrders = false)
        {
            List<IOrder> orders;
            if (includeBilledOrders)
                orders = (from o in PluginContext.Operations.GetOrders()
                    where o.Status == OrderStatus.New || o.Status == OrderStatus.Bill
                    select o).ToList();
            else
                orders = (from o in PluginContext.Operations.GetOrders()
                    where o.Status == OrderStatus.New
                    select o).ToList();
            // Tables.First() throws InvalidOperationException for an order with no tables, before
            // the popup opens.
            var orderStrings =
                orders.Select(s => $"Заказ № {s.Number} Стол: {s.Tables.First().Number}").ToList();
            PluginContext.Log.Info("Идет выбор заказа из существующих");
            var orderIndex = viewManager.ShowChooserPopup("Выберите открытый заказ", orderStrings, -1,
                ButtonWidth.Double);
            // A cancelled popup gives a negative index, and nothing returns here, so
            // orders[orderIndex] below throws ArgumentOutOfRangeException and that ends the flow,
            // as the log text says.
            if (orderIndex < 0)
                PluginContext.Log.Info("Пользователь отменил выбор заказа(выброс исключения)");
            var order = orders[orderIndex];
            return order.Id;
        }

        /// <summary>
        /// Maps chooser index 0 to New and 1 to Existing; a cancelled popup gives a negative index,
        /// which falls to default and throws InvalidOperationException after being logged.
        /// </summary>
        private OrderType ChooseOrderType(IViewManager viewManager)
        {
            var orderTypes = new List<string> { "Создать заказ", "Добавить в заказ" };
            PluginContext.Log.Info("Идет выбор типа заказа(создание или добавление в существующий)");
            var orderTypeIndex = viewManager.ShowChooserPopup("Выберите способ создания заказа", orderTypes, -1,
                ButtonWidth.Double);
            if (orderTypeIndex < 0)
                PluginContext.Log.Info("Пользователь отменил выбор типа заказа(выброс исключения)");
            switch (orderTypeIndex)
            {
                case 0:
                    return OrderType.New;
                case 1:
                    return OrderType.Existing;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Picks a hall, then finds a typed table number in it. Example: a hall with tables 1, 2
        /// and 3 and an input of 5 makes First throw; the catch shows that table 5 is not in that
        /// hall and rethrows.
        /// </summary>
        private Guid ChooseTable(IViewManager viewManager)
        {
            PluginContext.Log.Info("Идет выбор зала");
            // Halls without tables are left out, so the chosen hall always has at least one table
            // to search.
            var sections =
                PluginContext.Operations.GetRestaurantSections().Where(s => !s.Tables.IsEmpty()).ToList();
            var sectionNames = sections.Select(s => s.Name).ToList();
            var sectionIndex =
                viewManager.ShowChooserPopup("Выберите зал", sectionNames, -1, ButtonWidth.Double);
            // As in ChooseOrder, cancelling only logs here; sections[-1] below then throws
            // ArgumentOutOfRangeException.
            if (sectionIndex < 0)
                PluginContext.Log.Warn("Пользователь отменил выбор секции");
            var section = sections[sectionIndex];


            var tableNumber =
                viewManager.ShowInputPopup("Введите номер стола для создания заказа", InputTypes.Number) as
                    INumberInputResult;
            // A cancelled prompt, or a result that is not an INumberInputResult, becomes null
            // through the as cast and stops the flow with InvalidOperationException.
            if (tableNumber == null)
            {
                PluginContext.Log.Info("Пользователь отменил выбор стола");
                throw new InvalidOperationException();
            }
            try
            {
                var table = section.Tables.First(t => t.Number == tableNumber.Number);
                PluginContext.Log.Info($"Был выбран стол {table.Number} из секции {section.Name}");
                return table.Id;
            }
            catch (InvalidOperationException)
            {
                UiCaller.ShowMessageBox($"В секции {section.Name} не найден стол с номером {tableNumber.Number}");
                PluginContext.Log.Warn("Пользователь ввел несуществующий стол");
                throw;
            }
        }

        /// <summary>
        /// Activates a card by creating an activation order at a chosen table or by adding the
        /// activation to an existing New order; unlike the top-up flow, both branches send the
        /// RefCard as well as the number.
        /// </summary>
        private void CardActivation(IViewManager viewManager, IReceiptPrinter receiptPrinter,
            IProgressBar progressBar)
        {
            PluginContext.Log.Info("Начата активация карты");
            ReadCardFromAnyDevice(viewManager, progressBar);
            if (_currentCard == null)
            {
                PluginContext.Log.Info("Пользователь не считал карту");
                return;
            }
            var orderType = ChooseOrderType(viewManager);
            switch (orderType)
            {
                case OrderType.New:
                {
                    PluginContext.Log.Info("Создается новый заказ");
                    var tableId = ChooseTable(viewManager);
                    var order = new Common.Models.CardActivationOrder()
                    {
                        TableId = tableId,
                        Card = _currentCard.Number,
                        RefCard = _currentCard.RefCard
                    };
                    try
                    {
                        var resultMessage = _httpClient.CreateCardActivationOrder(order).Result;
                        PluginContext.Log.Info("Ответ от pos:"+resultMessage);
                        UiCaller.ShowMessageBox(resultMessage);
                    }
                    catch (AggregateException ex)
                    {
                        // Shows only the first inner exception's message, where the other flows
                        // pass the exception to HandleAggregateExceptionFromPos.
                        UiCaller.ShowMessageBox(ex.InnerExceptions.First().Message);
                        PluginContext.Log.Error("Ошибка при создании заказа активации", ex);
                        throw;
                    }


                    break;
                }
                case OrderType.Existing:
                    PluginContext.Log.Info("Редактируется существующий заказ");
                    var orderId = ChooseOrder(viewManager);
                    var activation = new Common.Models.CardActivation()
                    {
                        Card = _currentCard.Number,
                        RefCard = _currentCard.RefCard
                    };
                    try
                    {
                        var resultMessage = _httpClient.AddCardActivationToOrder(activation, orderId).Result;
                        PluginContext.Log.Info("Ответ от pos:" + resultMessage);

                        UiCaller.ShowMessageBox(resultMessage);
                    }
                    catch (AggregateException ex)
                    {
                        UiCaller.ShowMessageBox(ex.InnerExceptions.First().Message);
                        PluginContext.Log.Error("Ошибка при редактировании заказа активации", ex);

                        throw;
                    }
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Makes no server call beyond the lookup inside ReadCardFromAnyDevice and shows the found
        /// card's ToString text.
        /// </summary>
        private void GetCardInfo(IViewManager viewManager, IReceiptPrinter receiptPrinter,
            IProgressBar progressBar)
        {
            PluginContext.Log.Info("Начат запрос данных о карте");
            ReadCardFromAnyDevice(viewManager, progressBar);
            if (_currentCard == null)
            {
                PluginContext.Log.Info("Пользователь не считал карту");
                return;
            }
            PluginContext.Log.Info($"Считана карта:{_currentCard.Number} Guid:{_currentCard.RefCard}");
            UiCaller.ShowMessageBox(_currentCard.ToString());
        }


        /// <summary>
        /// Reports its outcome only through _currentCard: null when nothing was read or the server
        /// found no card, otherwise the found card; a server failure clears the raw fields and
        /// rethrows. The number is looked up in preference to the Guid, so a webcam text that also
        /// parses as a GUID is looked up as a number.
        /// </summary>
        private void ReadCardFromAnyDevice(IViewManager viewManager, IProgressBar progressBar)
        {
            var readerType = ChooseInputType(viewManager);
            ReadCard(viewManager, progressBar, readerType);
            if (_currentCardNumber == null && _currentCardGuid == Guid.Empty)
                _currentCard = null;
            else
            {
                // Its token goes to the progress display and is cancelled on the found, not-found
                // and AggregateException paths.
                var cancel = new CancellationTokenSource();
                try
                {
                    UiCaller.ShowProgressOperation("Ищем карту в базе лояльности...", cancel.Token);
                    if (_currentCardNumber != null)
                        _currentCard = _httpClient.GetCardInfo(_currentCardNumber).Result;
                    else
                        _currentCard = _httpClient.GetCardInfo(_currentCardGuid).Result;
                    // Clearing the raw input after the lookup, whether the card was found or not,
                    // keeps the next read from mistaking stale values for a new scan.
                    _currentCardNumber = null;
                    _currentCardGuid = Guid.Empty;
                    // A null from the server counts as not found; the message is shown here and
                    // the caller's null check then ends the flow.
                    if (_currentCard == null)
                    {
                        cancel.Cancel();
                        UiCaller.ShowMessageBox("Карта не найдена в системе лояльности!");
                        return;
                    }
                    cancel.Cancel();
                }
                catch (AggregateException ex)
                {
                    cancel.Cancel();
                    _currentCardNumber = null;
                    _currentCardGuid = Guid.Empty;
                    ex.HandleAggregateExceptionFromPos();
                    PluginContext.Log.Error("Произошла ошибка при запросе карты от pos сервера", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// The list order must match the switch: 0 is the card track, 1 the scanner, 2 the webcam;
        /// a cancelled popup gives a negative index and throws InvalidOperationException.
        /// </summary>
        private ReaderType ChooseInputType(IViewManager viewManager)
        {
            var readerTypes = new List<string> { "Прокатка карты", "Считывание сканером", "Веб-камера" };
            var readerTypeIndex = viewManager.ShowChooserPopup("Выберите способ чтения карты", readerTypes, -1,
                ButtonWidth.Double);
            switch (readerTypeIndex)
            {
                case 0:
                    return ReaderType.CardTrack;
                case 1:
                    return ReaderType.Scanner;
                case 2:
                    return ReaderType.WebCam;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Fills _currentCardNumber or _currentCardGuid from the chosen reader without calling the
        /// server; a reader that yields nothing sets no value, which the caller detects.
        /// </summary>
        private void ReadCard(IViewManager viewManager, IProgressBar progressBar, ReaderType readerType)
        {
            switch (readerType)
            {
                case ReaderType.CardTrack:
                    PluginContext.Log.Info("Выбрано считывание магнитного трека");
                    var cardInput = viewManager.ShowInputPopup("Прокатайте карту CSC.", InputTypes.Card) as
                        ICardInputResult;
                    // Track2 of the swiped card becomes the card number; a cancelled prompt gives
                    // null through the ?. operator, which the caller treats as no card.
                    _currentCardNumber = cardInput?.Track2;
                    break;
                case ReaderType.Scanner:
                    PluginContext.Log.Info("Выбрано считывание сканером");
                    // Cleared before subscribing so that input buffered by the listener before
                    // this prompt, or a signal left from an earlier scan, is not taken as the
                    // scanned code.
                    _keyboardListener.Clear();
                    _qrReceived.Reset();
                    _keyboardListener.QrCardReceived += ChangeCurrentCardNumber;
                    _keyboardListener.QrGuidReceived += ChangeCurrentCardGuid;
                    var cts = new CancellationTokenSource();
                    UiCaller.ShowProgressOperation("Просканируйте QR код.", cts.Token);
                    // Blocks the calling thread for up to 10,000 ms until either event handler
                    // signals; whichever of the two events fires first releases the wait.
                    if (!_qrReceived.WaitOne(10_000))
                    {
                        // Clearing comes after unsubscribing, so a value written by an event that
                        // fired just after the timeout is dropped rather than taken as a scan.
                        cts.Cancel();
                        _keyboardListener.QrCardReceived -= ChangeCurrentCardNumber;
                        _keyboardListener.QrGuidReceived -= ChangeCurrentCardGuid;
                        _currentCardGuid = Guid.Empty;
                        _currentCardNumber = null;
                    }
                    else
                    {
                        // Both branches unsubscribe, so the handlers react only during this wait
                        // and later scans leave the fields alone.
                        cts.Cancel();
                        _keyboardListener.QrCardReceived -= ChangeCurrentCardNumber;
                        _keyboardListener.QrGuidReceived -= ChangeCurrentCardGuid;
                    }

                    break;
                case ReaderType.WebCam:
                    PluginContext.Log.Info("Выбрано считывание веб-камерой");
                    // The scanned text becomes the card number; TryParse sets _currentCardGuid to
                    // Guid.Empty when the text is not a GUID, including when it is null.
                    _currentCardNumber = UiCaller.ScanQrFromWebCam();
                    Guid.TryParse(_currentCardNumber, out _currentCardGuid);

                    break;
                default:
                    throw new ArgumentException(nameof(readerType));
            }
        }

        /// <summary>
        /// Writes the field before Set, so the thread waiting in ReadCard finds the value once
        /// WaitOne returns.
        /// </summary>
        private void ChangeCurrentCardGuid(object sender, NewGuidEventArgs e)
        {
            _currentCardGuid = e.Guid;
            _qrReceived.Set();
        }

        /// <summary>
        /// Same order as the Guid handler: the value is stored first, then the wait is released.
        /// </summary>
        private void ChangeCurrentCardNumber(object sender, NewStringEventArgs e)
        {
            _currentCardNumber = e.Text;
            _qrReceived.Set();
        }

        private enum OrderType
        {
            New,
            Existing
        }

        /// <summary>
        /// Values follow the ChooseInputType indices 0, 1 and 2.
        /// </summary>
        private enum ReaderType
        {
            CardTrack,
            Scanner,
            WebCam
        }
    }
}
