// Stand-in for the DLToolkit.Forms.Controls.FlowListView package, which no registry here serves:
// FlowObservableCollection is an ObservableCollection with AddRange.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DLToolkit.Forms.Controls
{
    public class FlowObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Adds each item in turn, so a bound list sees every addition.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
                Add(item);
        }
    }
}
