using LormeDor.Devices.CscKeyboardListener;
using LormeDor.Front.Plugins.Calteza.UI;
using Resto.Front.Api;

namespace LormeDor.Front.Plugins.Calteza
{
    /// <summary>
    /// The plug-in the POS creates: it adds the card buttons, and removes them when disposed.
    /// </summary>
    public sealed class CaltezaPlugin : IFrontPlugin
    {
        private readonly PluginButtons _buttons;

        public CaltezaPlugin()
        {
            _buttons = new PluginButtons(new CscKeyboardListener());
        }

        public void Dispose()
        {
            _buttons.Dispose();
        }
    }
}
