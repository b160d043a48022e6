/*
 * Subclass of the Syncfusion autocomplete control with an empty constructor and no added
 * behaviour.
 */
using ObraLor.Resources;
using Syncfusion.SfAutoComplete.XForms;

namespace ObraLor.Controls
{
    public class CustomAutocomplete : SfAutoComplete
    {
        public CustomAutocomplete()
        {
        }
    }
}
