/*
 * Non-generic form of the busy behavior for any VisualElement. It adds nothing.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
namespace RenraLin.Behaviors
{
	public class BusyVisualElementBehavior : BusyGenericVisualElemenBehavior<VisualElement>
	{		
	}
}
