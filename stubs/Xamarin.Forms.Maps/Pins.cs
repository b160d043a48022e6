// Stand-in for what the Map and Pin of Xamarin.Forms.Maps and, linked into that stand-in with
// GOOGLEMAPS defined, of Xamarin.Forms.GoogleMaps have alike: pins made from ItemsSource with
// ItemTemplate, each bound to its item, the visible region, and a pin's position, address and label.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Xamarin.Forms.Internals;

#if GOOGLEMAPS
namespace Xamarin.Forms.GoogleMaps
#else
namespace Xamarin.Forms.Maps
#endif
{
    public partial class Map : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(Map), null,
                propertyChanged: (b, o, n) => ((Map)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(Map), null,
                propertyChanged: (b, o, n) => ((Map)b).CreatePins());

        MapSpan visibleRegion;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public IList<Pin> Pins { get; } = new List<Pin>();

        public MapSpan VisibleRegion
        {
            get => visibleRegion;
            private set
            {
                if (visibleRegion == value)
                    return;
                visibleRegion = value;
                OnPropertyChanged();
            }
        }

        // What a renderer calls when the user pans or zooms the map.
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetVisibleRegion(MapSpan value) => VisibleRegion = value;

        void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= OnItemsChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += OnItemsChanged;
            CreatePins();
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => CreatePins();

        void CreatePins()
        {
            Pins.Clear();
            if (ItemsSource == null || ItemTemplate == null)
                return;
            foreach (var item in ItemsSource)
            {
                var pin = (Pin)ItemTemplate.SelectDataTemplate(item, this).CreateContent();
                pin.BindingContext = item;
                Pins.Add(pin);
            }
        }
    }

    public partial class Pin
    {
        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));

        public static readonly BindableProperty AddressProperty =
            BindableProperty.Create(nameof(Address), typeof(string), typeof(Pin), null);

        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin), null);

        public Position Position
        {
            get => (Position)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public string Address
        {
            get => (string)GetValue(AddressProperty);
            set => SetValue(AddressProperty, value);
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }
    }
}
