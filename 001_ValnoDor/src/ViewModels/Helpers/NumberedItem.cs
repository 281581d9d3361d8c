/*
 * Wraps items with a one-based position index that notifies bindings when it is changed.
 */
using System.Collections.Generic;
using Caliburn.Micro;

namespace ValnoDor.ViewModels.Helpers
{
    public class NumberedItem<T> : Screen
    {
        int _index;
        public T Item { get; set; }
        public int Index { get => _index; set { _index = value; NotifyOfPropertyChange("Index"); } }

        /// <summary>
        /// Numbers items in enumeration order starting at 1, because ++i increments before use. An
        /// empty input gives an empty list, and T1 is independent of the class's T.
        /// </summary>
        public static List<NumberedItem<T1>> InitCollection<T1>(IEnumerable<T1> collection)
        {
            int i = 0;
            var list = new List<NumberedItem<T1>>();
            foreach (var item in collection)
            {
                list.Add(new NumberedItem<T1>() { Item = item, Index = ++i });
            }
            return list;
        }
    }
}
