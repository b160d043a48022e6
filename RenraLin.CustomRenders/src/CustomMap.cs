/*
 * Forms map that lets shared code announce a chosen pin to PinSelected subscribers.
 */
using Xamarin.Forms.Maps;

namespace RenraLin.CustomRenders.Map
{
    public class CustomMap : Xamarin.Forms.Maps.Map
    {
        public event System.EventHandler<Pin> PinSelected;

        public void SendPinSelectedEvent(Pin pin)
        {
            // The null-conditional invoke makes this a no-op when nothing has subscribed.
            this.PinSelected?.Invoke(this, pin);
        }
    }
}
