/*
 * Hosts a piece of content alongside a menu, and can lift its own view out of the layout into a
 * borderless full-screen window and put it back. ToggleFullscreen is the single switch. Entering
 * detaches the view from its ContentControl parent and shows it in a new window on the selected
 * monitor. Leaving reverses those steps and restores the original parent. The view reference is
 * set only in ViewAttached, so the view must be attached before toggling. While in full screen,
 * Escape exits, plus moves to the next monitor, and any other key goes to KeyEventHandler.
 */
using Caliburn.Micro;
using ValnoDor.ViewModels.Shared.Controls.Menu;
using ValnoDor.Views.Shared.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using W = System.Windows.Forms;

namespace ValnoDor.ViewModels.Shared.Controls
{
    public class LayoutSegmentViewModel<T> : CoreViewModel
    {
        public bool IsFullscreen
        {
            get { return _fullScreenWindow != null; }
        }

        private Window _fullScreenWindow;
        private DependencyObject _originalParent;
        private LayoutSegmentView _view;

        public LayoutSegmentViewModel(T content, MenuViewModel menu) : base(true)
        {
            Content = content;
            Menu = menu;

            ViewAttached += (s, e) => _view = GetView() as LayoutSegmentView;
            // Deactivation leaves full screen: the window is closed and the view goes back to its
            // original parent, so IsFullscreen reads false.
            this.Deactivated += (s, e) => { if (_fullScreenWindow != null) ToggleFullscreen(); };
        }

        public T Content { get; protected set; }
        public MenuViewModel Menu { get; }
        /// <summary>
        /// Gives the caller the current content and resets the slot to the type's default, so the
        /// segment no longer holds it.
        /// </summary>
        public T RemoveContent()
        {
            T content = Content;
            Content = default(T);
            return content;
        }
        public void SetContent(T content)
        {
            Content = content;
        }

        public KeyEventHandler KeyEventHandler { get; set; }

        /// <summary>
        /// Index into the screen list used when entering full screen. It is kept after leaving, so
        /// full screen reopens on the last chosen monitor.
        /// </summary>
        private int _currentDisplay = 0;

        public void ToggleFullscreen()
        {
            if (_fullScreenWindow == null)
            {
                // The view is first removed from its parent because a WPF element can have only
                // one logical parent, and assigning it to the new window while still attached
                // would throw.
                _originalParent = _view.Parent;
                ((ContentControl)_originalParent).Content = null;

                _fullScreenWindow = new Window()
                {
                    Content = _view,
                    WindowStyle = WindowStyle.None,
                    ResizeMode =  ResizeMode.NoResize
                };

                // Maximizing waits until Loaded, so the window has already been moved onto the
                // chosen screen's bounds and maximizes on that monitor.
                _fullScreenWindow.Loaded += (s, e) => _fullScreenWindow.WindowState = WindowState.Maximized;
                _fullScreenWindow.PreviewKeyDown += (s, e) =>
                {
                    if (e.Key == Key.Escape)
                        ToggleFullscreen();
                    else if ((e.Key == Key.OemPlus || e.Key == Key.Add) && W.SystemInformation.MonitorCount > 1)
                    {
                        // With two monitors the index goes 0, 1, then wraps to 0. The double
                        // toggle then closes the window and rebuilds it on the new screen.
                        _currentDisplay++;
                        if (_currentDisplay >= W.SystemInformation.MonitorCount)
                            _currentDisplay = 0;
                        ToggleFullscreen();
                        ToggleFullscreen();
                    }
                    else
                        KeyEventHandler?.Invoke(s, e);
                };

                var screenBounds = W.Screen.AllScreens[_currentDisplay].Bounds;
                _fullScreenWindow.Left = screenBounds.Left;
                _fullScreenWindow.Top = screenBounds.Top;
                _fullScreenWindow.Width = screenBounds.Width;
                _fullScreenWindow.Height = screenBounds.Height;

                _fullScreenWindow.Show();
            }
            else
            {
                ((Window)_view.Parent).Content = null;
                _fullScreenWindow.Close();
                _fullScreenWindow = null;
                ((ContentControl)_originalParent).Content = _view;
            }
            NotifyOfPropertyChange("IsFullscreen");
        }
    }
}
