// Stand-in for GongSolutions.Wpf.DragDrop (a WPF drag-and-drop library no package registry here
// serves): only the members ValnoDor calls, written from its callers.
using System.Collections;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDragInfo
    {
        IEnumerable SourceCollection { get; }
    }

    public interface IDropInfo
    {
        object Data { get; }
        IDragInfo DragInfo { get; }
        IEnumerable TargetCollection { get; }
        int InsertIndex { get; }
        DragDropEffects Effects { get; set; }
    }

    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
    }

    /// <summary>Moves the dragged item from its list to the drop position.</summary>
    public class DefaultDropHandler : IDropTarget
    {
        public virtual void DragOver(IDropInfo dropInfo)
        {
            dropInfo.Effects = dropInfo.Data != null && dropInfo.TargetCollection is IList ? DragDropEffects.Move : DragDropEffects.None;
        }

        public virtual void Drop(IDropInfo dropInfo)
        {
            var source = dropInfo.DragInfo?.SourceCollection as IList;
            var target = dropInfo.TargetCollection as IList;
            if (dropInfo.Data == null || target == null)
                return;
            int index = dropInfo.InsertIndex;
            int oldIndex = source?.IndexOf(dropInfo.Data) ?? -1;
            if (oldIndex >= 0)
            {
                source.RemoveAt(oldIndex);
                if (source == target && oldIndex < index)
                    index--;
            }
            target.Insert(System.Math.Min(System.Math.Max(index, 0), target.Count), dropInfo.Data);
        }
    }
}
