// Stand-in for GongSolutions.Wpf.DragDrop (see GongSolutions.Wpf.DragDrop.cs): the attached
// properties the settings views set, moving an item of a list by plain WPF drag and drop.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DragDrop
    {
        /// <summary>
        /// Setting the property back to false detaches nothing in this stub, and each new true
        /// value adds the mouse handlers again; the library unhooks its handlers when the property
        /// is cleared.
        /// </summary>
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop),
            new PropertyMetadata(false, (d, e) => { if ((bool)e.NewValue) { ((UIElement)d).PreviewMouseLeftButtonDown += MouseDown; ((UIElement)d).PreviewMouseMove += MouseMove; } }));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop),
            new PropertyMetadata(false, (d, e) => { if ((bool)e.NewValue) { var u = (UIElement)d; u.AllowDrop = true; u.DragOver += (s, a) => Handle(s, a, false); u.Drop += (s, a) => Handle(s, a, true); } }));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static bool GetIsDragSource(UIElement e) => (bool)e.GetValue(IsDragSourceProperty);
        public static void SetIsDragSource(UIElement e, bool value) => e.SetValue(IsDragSourceProperty, value);
        public static bool GetIsDropTarget(UIElement e) => (bool)e.GetValue(IsDropTargetProperty);
        public static void SetIsDropTarget(UIElement e, bool value) => e.SetValue(IsDropTargetProperty, value);
        public static IDropTarget GetDropHandler(UIElement e) => (IDropTarget)e.GetValue(DropHandlerProperty);
        public static void SetDropHandler(UIElement e, IDropTarget value) => e.SetValue(DropHandlerProperty, value);

        private static Point _start;

        private static void MouseDown(object sender, MouseButtonEventArgs e) => _start = e.GetPosition(null);

        private static void MouseMove(object sender, MouseEventArgs e)
        {
            var items = (ItemsControl)sender;
            Vector moved = e.GetPosition(null) - _start;
            object data = (e.OriginalSource as FrameworkElement)?.DataContext;
            if (e.LeftButton != MouseButtonState.Pressed || !items.Items.Contains(data)
                || (System.Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && System.Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance))
                return;
            System.Windows.DragDrop.DoDragDrop(items, new DataObject(typeof(DropInfo), new DropInfo { Data = data, DragInfo = new DragInfo { SourceCollection = items.ItemsSource } }), DragDropEffects.Move);
        }

        private static void Handle(object sender, DragEventArgs e, bool drop)
        {
            var items = (ItemsControl)sender;
            var info = e.Data.GetData(typeof(DropInfo)) as DropInfo;
            var handler = GetDropHandler(items);
            e.Effects = DragDropEffects.None;
            e.Handled = true;
            // With no DropHandler set, nothing can be dropped in this stub, whereas the library
            // falls back to its default drop handler.
            if (info == null || handler == null)
                return;
            info.TargetCollection = items.ItemsSource;
            int index = items.Items.IndexOf((e.OriginalSource as FrameworkElement)?.DataContext);
            // InsertIndex is the index of the item under the pointer, or the list's end; the
            // library also moves it past that item when the pointer is over the item's lower half.
            info.InsertIndex = index < 0 ? items.Items.Count : index;
            info.Effects = DragDropEffects.None;
            if (drop)
                handler.Drop(info);
            else
                handler.DragOver(info);
            e.Effects = info.Effects;
        }

        private class DragInfo : IDragInfo
        {
            public IEnumerable SourceCollection { get; set; }
        }

        private class DropInfo : IDropInfo
        {
            public object Data { get; set; }
            public IDragInfo DragInfo { get; set; }
            public IEnumerable TargetCollection { get; set; }
            public int InsertIndex { get; set; }
            public DragDropEffects Effects { get; set; }
        }
    }
}
