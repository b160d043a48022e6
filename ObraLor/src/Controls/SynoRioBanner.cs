/*
 * Banner subclass that offers a lazily created shared instance; the public constructor still
 * allows separate instances to be made.
 */
using System;
using RenraLin.Banner.Control;

namespace ObraLor.Controls
{
    public class SynoRioBanner:Banner
    {
        private static readonly Lazy<SynoRioBanner> _instance = new Lazy<SynoRioBanner>(() => new SynoRioBanner());

        public SynoRioBanner() : base() { }

        public static SynoRioBanner GetInstance() => _instance.Value;
    }
}
