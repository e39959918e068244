// Stand-in for the Rg.Plugins.Popup package (not served here): only the members this app calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Services
{
    /// <summary>
    /// The stack of open popups; the last one pushed is the one on top of the screen. The device
    /// shows them and sends their Appearing and Disappearing, as a platform renderer does.
    /// </summary>
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        readonly List<PopupPage> _stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => _stack;

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                return Task.FromException(new ArgumentNullException(nameof(page)));

            _stack.Add(page);
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (_stack.Count == 0)
                return Task.FromException(new InvalidOperationException("No popup is open."));

            _stack.RemoveAt(_stack.Count - 1);
            return Task.CompletedTask;
        }

        public Task PopAllAsync(bool animate = true)
        {
            if (_stack.Count == 0)
                return Task.FromException(new InvalidOperationException("No popup is open."));

            _stack.Clear();
            return Task.CompletedTask;
        }
    }
}
