/*
 * Wraps one points record with optional provider settings for display. Provider values win
 * wherever they are present. Without settings, the name comes from the points record, the image
 * aspect falls back to fit, and every feature flag is false.
 */
using System;
using ObraLor.Models;
using Xamarin.Forms;

namespace ObraLor.ViewModels
{
    public class VirtualCardPointsProviderViewModel
    {
        private readonly Points _points;
        private readonly VirtualCardPointsProvider _virtualCardPointsProvider;


        /// <summary>
        /// points must not be null, because Provider and Count read it directly. The provider
        /// settings may be null.
        /// </summary>
        public VirtualCardPointsProviderViewModel(Points points, VirtualCardPointsProvider virtualCardPointsProvider)
        {
            _points = points;
            _virtualCardPointsProvider = virtualCardPointsProvider;
        }

        /// <summary>
        /// The provider name stored on the points record is used when there are no settings or the
        /// settings name is null.
        /// </summary>
        public string Provider => _virtualCardPointsProvider?.Name ?? _points.Provider;

        public int Count => _points.Count;

        public string Image => _virtualCardPointsProvider?.Image;

        /// <summary>
        /// A missing settings object, a null aspect text or text that does not parse as an Aspect
        /// name all give AspectFit.
        /// </summary>
        public Aspect ImageAspect => Enum.TryParse(_virtualCardPointsProvider?.ImageAspect, out Aspect aspect) ? aspect : Aspect.AspectFit;

        /// <summary>
        /// The comparison with true means a missing value, or missing provider settings, counts
        /// as disabled.
        /// </summary>
        public bool IsPointsRedeemEnable => _virtualCardPointsProvider?.IsPointsRedeemEnable == true;

        public bool IsPointsRankingEnable => _virtualCardPointsProvider?.IsPointsRankingEnable == true;

        public bool IsPointsHistoryEnable => _virtualCardPointsProvider?.IsPointsHistoryEnable == true;

        public bool IsMapEnable => _virtualCardPointsProvider?.IsMapEnable == true;

        /// <summary>
        /// Returns the provider settings as passed in, including null.
        /// </summary>
        public VirtualCardPointsProvider Model => _virtualCardPointsProvider;
    }
}
