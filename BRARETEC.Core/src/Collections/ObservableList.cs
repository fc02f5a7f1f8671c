using System.Collections.ObjectModel;

namespace BRARETEC.Collections
{
    /// <summary>
    /// A list that reports its changes through CollectionChanged.
    /// </summary>
    public class ObservableList<T> : ObservableCollection<T>
    {
    }
}
