/*
 * Wraps an item with the string Id used to match favourites and a settable IsFav flag.
 */
using System;

namespace RenraLin.Services.Favourites.Model
{
    /// <summary>
    /// Class for use with favourites
    /// </summary>
    public class FavItem<T>
    {
        readonly T _item;
        readonly string _id;

        public FavItem(T item, string id)
        {
            // Both arguments are required; a null item or a null id throws ArgumentNullException.
            _item = item ?? throw new ArgumentNullException(nameof(item));
            _id = id ?? throw new ArgumentNullException(nameof(id));
        }

        public T Item 
        { 
            get 
            { 
                return _item; 
            } 
        }

        public string Id 
        { 
            get 
            { 
                return _id; 
            } 
        }

        public bool IsFav { get; set; }
    }
}
