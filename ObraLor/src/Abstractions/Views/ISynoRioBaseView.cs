/*
 * Contract for a view that exposes a settable Banner property.
 */
using RenraLin.Banner.Control;

namespace ObraLor.Abstractions.Views
{
    public interface ISynoRioBaseView
    {
        Banner SynoRioBanner { get; set; }
    }
}
