/*
 * Trigger action that sets a named property on the element by reflection, first resolving
 * DynamicResource values from the enclosing page's resources.
 */
using RenraLin.Helpers;
using System.Reflection;
using Xamarin.Forms;

namespace RenraLin.Extensions
{
    public class SetterTriggerAction : TriggerAction<VisualElement>
    {
        public string Property { get; set; }
        public object Value { get; set; }

        protected override void Invoke(VisualElement sender)
        {
            // An unknown property name gives null, and the ?. calls below then set nothing.
            var popertyInfo = sender.GetType().GetProperty(Property);

            if (Value is Xamarin.Forms.Internals.DynamicResource dynamicValue)
            {
                // Reads the key from the nearest ancestor page's own Resources, through a
                // ContentPage cast.
                var popertyValue = ((sender.GetParentPage() as ContentPage).Resources)[dynamicValue.Key];
                popertyInfo?.SetValue(sender, popertyValue);
                return;
            }

            popertyInfo?.SetValue(sender, Value);
        }
    }
}
