/*
 * Shows a view model in a popup window and re-centres that window over the application's main
 * window whenever its size changes. The non-generic PopupViewModel is shorthand for hosting any
 * CoreViewModel. The window reference, the Escape handler and the resize handler are all set up
 * when the view attaches, so Show or ShowToolWindow must run before closing or centring can work.
 * Closing either asks the content through the close strategy first or, when forced, closes the
 * window directly.
 */
using Caliburn.Micro;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ValnoDor.ViewModels.Shared.Controls
{
    public class PopupViewModel : PopupViewModel<CoreViewModel> { public PopupViewModel(string title, bool canEscape, CoreViewModel content) : base(title, canEscape, content) { } }
    public class PopupViewModel<T> : CoreViewModel
    {
        public bool CanEscape { get; private set; }
        public string Title { get; protected set; }
        public bool HideTitleBar { get; set; }
        public T Content { get => _content; private set => _content = value; }

        protected T _content;
        private Window _window;

        /// <summary>
        /// The close strategy decides whether the content may close, and CloseIfAllowed closes the
        /// window only when the answer is yes.
        /// </summary>
        public void TryClose()
        {
            // The array is cast through object so that the as-conversion to IEnumerable<object>
            // can rely on array covariance, which applies when T is a reference type.
            CloseStrategy.Execute((object)new T[] { _content } as IEnumerable<object>, CloseIfAllowed);
        }

        public void KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape && CanEscape)
                TryClose();
        }

        public void Close(bool force, int? contentId = null)
        {
            // Acts when no id is given, or when the content's Id matches. For example, contentId 5
            // against a content Id of 7 does nothing. Content that is not a CoreViewModel yields a
            // null Id, so it is affected only by calls without an id.
            if ((Content as CoreViewModel)?.Id == contentId || !contentId.HasValue)
            {
                // A forced close skips the close strategy and shuts the window at once. An
                // unforced close is allowed only for popups that can be escaped.
                if (force)
                {
                    _window.Close();
                }
                else if (CanEscape)
                {
                    TryClose();
                }
            }
        }

        public PopupViewModel(string title, bool canEscape, T content) : base(true)
        {
            ViewAttached += (s, e) =>
            {
                _window = GetView() as Window;
                _window.KeyDown += KeyDown;
                _window.SizeChanged += OnResize;
            };

            Content = content;
            Title = title;
            CanEscape = canEscape;
        }

        public bool IsToolWindow { get; protected set; }
        public void ShowToolWindow(string title = "")
        {
            IsToolWindow = true;
            // Tool windows keep a normal single border and a caption set from the title argument,
            // unlike the borderless transparent popups shown by Show.
            WindowManager.ShowWindow(this, null, new Dictionary<string, object>
            {
                { "ShowInTaskbar", false },
                { "WindowStyle", WindowStyle.SingleBorderWindow },
                { "MaximizeBox", false },
                { "MinimizeBox ", false },
                { "ResizeMode", ResizeMode.NoResize },
                { "AllowsTransparency", false },
                { "Background", new SolidColorBrush(Colors.Transparent) },
                { "Title", title }
            });
        }
        public void Show(bool block = false)
        {
            IsToolWindow = false;
            // When blocking, ShowDialog is modal and does not return until the popup closes.
            // Otherwise the popup opens alongside the caller.
            if (block)
            {
                WindowManager.ShowDialog(this, settings: new Dictionary<string, object>
                    {
                        { "ShowInTaskbar", false },
                        { "WindowStyle", WindowStyle.None },
                        { "ResizeMode", ResizeMode.NoResize },
                        { "AllowsTransparency", true },
                        { "Background", new SolidColorBrush(Colors.Transparent) }
                    });
            }
            else
            {
                WindowManager.ShowWindow(this, settings: new Dictionary<string, object>
                {
                    { "ShowInTaskbar", false },
                    { "WindowStyle", WindowStyle.None },
                    { "ResizeMode", ResizeMode.NoResize },
                    { "AllowsTransparency", true },
                    { "Background", new SolidColorBrush(Colors.Transparent) }
                });
            }
        }

        private void OnResize(object sender, SizeChangedEventArgs eventArgs)
        {
            var source = PresentationSource.FromVisual(_window);
            // M11 of TransformFromDevice is WPF units per device pixel, for example about 0.667 at
            // 150% scaling. It falls back to 1 when the window has no presentation source yet.
            double dpi = source?.CompositionTarget?.TransformFromDevice.M11 ?? 1;
            var mainWindow = Application.Current.MainWindow;

            double mainWindowLeft = mainWindow.Left;
            double mainWindowTop = mainWindow.Top;
            double mainWindowWidth = System.Math.Floor(mainWindow.ActualWidth);
            double mainWindowHeight = System.Math.Floor(mainWindow.ActualHeight);

            // A maximized window does not report a usable Left and Top, so the working area of the
            // screen is used instead, converted from device pixels to WPF units.
            if (mainWindow.WindowState == WindowState.Maximized)
            {
                var currentScreen = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(_window).Handle);
                mainWindowLeft = currentScreen.WorkingArea.Left * dpi;
                mainWindowTop = currentScreen.WorkingArea.Top * dpi;
            }

            // Centres the popup on the main window. For example, a main window 1200 wide at left
            // 100 and a popup 400 wide gives (1200 - 400) / 2 + 100 = 500.
            _window.Left = (mainWindowWidth - eventArgs.NewSize.Width) / 2 + mainWindowLeft;
            _window.Top = (mainWindowHeight - eventArgs.NewSize.Height) / 2 + mainWindowTop;
        }

        private void CloseIfAllowed(bool canClose, IEnumerable<object> closable)
        {
            if (canClose)
            {
                // The base close runs first, and the window is then closed explicitly. Neither
                // runs when the close strategy refuses.
                base.TryClose();
                _window.Close();
            }
        }
    }
}
