/*
 * Runs the plug-in outside the POS so its start-up can be watched on the console. It fills
 * PluginContext with a console log and an in-memory button registry, constructs CaltezaPlugin,
 * prints the buttons it registered, then disposes it and prints the count again. Each registration
 * returns a disposable that removes its own button, so the second count shows what disposing the
 * plug-in took away.
 */
using System;
using System.Collections.Generic;
using LormeDor.Front.Plugins.Calteza;
using System.Reactive.Disposables;
using Resto.Front.Api.V5;

namespace Calteza.Example
{
    /// <summary>
    /// Plays the POS's part in starting the plug-in: sets the log and the button registry, creates
    /// the plug-in, lists its buttons, then disposes it.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            var integration = new ConsoleIntegration();
            // PluginContext is filled before the plug-in is constructed, as the host is expected
            // to do, so the plug-in finds the registry when it adds its buttons.
            PluginContext.Log = new ConsoleLog();
            PluginContext.Integration = integration;

            var plugin = new CaltezaPlugin();
            Console.WriteLine($"Кнопок на кассе: {integration.Buttons.Count}");
            foreach (var button in integration.Buttons)
                Console.WriteLine($"  {button.Caption}");

            plugin.Dispose();
            Console.WriteLine($"Плагин выгружен, кнопок на кассе: {integration.Buttons.Count}");
        }

        private sealed class ConsoleLog : ILog
        {
            public void Info(string message) => Console.WriteLine($"INFO  {message}");

            public void Warn(string message) => Console.WriteLine($"WARN  {message}");

            public void Error(string message, Exception exception) => Console.WriteLine($"ERROR {message}: {exception}");
        }

        private sealed class ConsoleIntegration : IIntegrationService
        {
            public List<Button> Buttons { get; } = new List<Button>();

            public IDisposable AddButton(Button button)
            {
                Buttons.Add(button);
                Console.WriteLine($"Добавлена кнопка: {button.Caption}");
                // This disposable undoes only this one registration, and disposing the plug-in
                // relies on it to empty Buttons.
                return Disposable.Create(() =>
                {
                    Buttons.Remove(button);
                    Console.WriteLine($"Удалена кнопка: {button.Caption}");
                });
            }
        }
    }
}
