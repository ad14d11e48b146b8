using System.Collections.Generic;
using System.ComponentModel;

namespace Library
{
    /// <summary>
    /// A BindingList that can be sorted by one of the properties of T.
    /// </summary>
    public class SortableBindingList<T> : BindingList<T>
    {
        /// <summary>
        /// Sorts the list in place through PropertyComparerCollection, then tells the bound
        /// controls that the whole list changed.
        /// </summary>
        public void ApplySort(string propertyName, ListSortDirection direction)
        {
            PropertyDescriptor Property = TypeDescriptor.GetProperties(typeof(T))[propertyName];
            ListSortDescriptionCollection Sorts = new ListSortDescriptionCollection(new ListSortDescription[] { new ListSortDescription(Property, direction) });
            ((List<T>)this.Items).Sort(new PropertyComparerCollection<T>(Sorts));
            this.ResetBindings();
        }
    }
}
