/*
 * Generic wrapper for one item; LocationListViewModel sends it with the new selection.
 */
using DataLibrary.DataContext;

namespace App.Messages {
    public class ScrollToMessage<T> {
        public T Item { get; set; }
        public ScrollToMessage(T item) {
            Item = item;
        }
    }
}
