// Stand-in for the POS front program's plug-in API (Resto.Front.Api.V5), which no registry serves.
// It holds only the members the plug-in calls; the POS (or the example and the tests, playing its
// part) sets PluginContext and implements the services.
using System;
using System.Collections.Generic;
using Resto.Front.Api.V5.Data.Orders;
using Resto.Front.Api.V5.Data.View;
using Resto.Front.Api.V5.UI;

namespace Resto.Front.Api
{
    /// <summary>
    /// The type the POS creates a plug-in through; disposed when the plug-in is unloaded.
    /// </summary>
    public interface IFrontPlugin : IDisposable
    {
    }
}

namespace Resto.Front.Api.V5
{
    /// <summary>
    /// The services the POS hands to a plug-in; the host sets them before creating the plug-in.
    /// </summary>
    public static class PluginContext
    {
        public static ILog Log { get; set; }

        public static IOperationService Operations { get; set; }

        public static IIntegrationService Integration { get; set; }
    }

    public interface ILog
    {
        void Info(string message);

        void Warn(string message);

        void Error(string message, Exception exception);
    }

    public interface IOperationService
    {
        IReadOnlyList<IOrder> GetOrders();

        IOrder GetOrderById(Guid orderId);

        IReadOnlyList<IRestaurantSection> GetRestaurantSections();
    }

    public interface IIntegrationService
    {
        /// <summary>
        /// Shows the button on the POS; disposing the result removes it.
        /// </summary>
        IDisposable AddButton(Button button);
    }

    /// <summary>
    /// A plug-in button: its caption and what the POS calls when it is pressed.
    /// </summary>
    public sealed class Button
    {
        public Button(string caption, Action<IViewManager, IReceiptPrinter, IProgressBar> callback)
        {
            Caption = caption;
            Callback = callback;
        }

        public string Caption { get; }

        public Action<IViewManager, IReceiptPrinter, IProgressBar> Callback { get; }
    }
}

namespace Resto.Front.Api.V5.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Bill
    }

    public interface ITable
    {
        Guid Id { get; }

        int Number { get; }
    }

    public interface IOrder
    {
        Guid Id { get; }

        int Number { get; }

        OrderStatus Status { get; }

        IReadOnlyList<ITable> Tables { get; }
    }

    public interface IRestaurantSection
    {
        string Name { get; }

        IReadOnlyList<ITable> Tables { get; }
    }
}

namespace Resto.Front.Api.V5.Data.View
{
    public enum ButtonWidth
    {
        Double
    }

    [Flags]
    public enum InputTypes
    {
        Number = 1,
        Card = 2
    }

    /// <summary>
    /// What an input popup returns; the concrete type tells which input was made.
    /// </summary>
    public interface IInputResult
    {
    }

    public interface INumberInputResult : IInputResult
    {
        int Number { get; }
    }

    public interface ICardInputResult : IInputResult
    {
        string Track2 { get; }
    }
}

namespace Resto.Front.Api.V5.UI
{
    public interface IViewManager
    {
        /// <summary>
        /// Returns the index of the chosen item, or a negative number when cancelled.
        /// </summary>
        int ShowChooserPopup(string title, IList<string> items, int selectedIndex, ButtonWidth buttonWidth);

        /// <summary>
        /// Returns null when cancelled.
        /// </summary>
        IInputResult ShowInputPopup(string title, InputTypes inputTypes);
    }

    public interface IReceiptPrinter
    {
    }

    public interface IProgressBar
    {
    }
}
