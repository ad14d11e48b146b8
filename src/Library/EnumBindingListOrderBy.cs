/*
 * Enum with two ordering choices for a binding list: None or Description.
 */
using System.ComponentModel;

namespace Library
{
    public enum EnumBindingListOrderBy
    {
        None,
        Description
    }

}
