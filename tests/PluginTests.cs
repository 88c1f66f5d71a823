/*
 * Checks that creating CaltezaPlugin the way the POS does registers the four card buttons in a
 * fixed order, and that disposing it unregisters every one. RecordingIntegration keeps only the
 * captions, and each returned disposable removes its caption by value.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using Resto.Front.Api;
using Resto.Front.Api.V5;
using Xunit;

namespace LormeDor.Front.Plugins.Calteza.Tests
{
    public class PluginTests
    {
        private sealed class RecordingIntegration : IIntegrationService
        {
            public List<string> Captions { get; } = new List<string>();

            public IDisposable AddButton(Button button)
            {
                Captions.Add(button.Caption);
                return Disposable.Create(() => Captions.Remove(button.Caption));
            }
        }

        [Fact]
        public void PluginAddsTheFourCardButtonsAndDisposeRemovesThem()
        {
            var integration = new RecordingIntegration();
            // This is set before the plug-in is created so that its buttons reach this recorder.
            PluginContext.Integration = integration;

            // The POS creates a plug-in through its parameterless constructor.
            var plugin = (IFrontPlugin)Activator.CreateInstance(typeof(CaltezaPlugin));

            // Assert.Equal compares the sequences in order, so the order of registration is
            // checked as well as the captions.
            Assert.Equal(new[]
            {
                "Информация о карте CSC",
                "Активация карты CSC",
                "Привязка карты к заказу",
                "Пополнение карты CSC"
            }, integration.Captions);
            plugin.Dispose();
            Assert.Empty(integration.Captions);
        }
    }
}
