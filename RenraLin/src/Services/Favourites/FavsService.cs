/*
 * Keeps a list of favourite items under one preference key. GetFavs loads the whole stored list,
 * and each write method edits that copy and saves the full list back. Entries are matched by Id
 * alone, so adding an item whose Id is already stored replaces the old entry instead of
 * duplicating it. Failures in the write methods are logged when a logger is present and reported
 * as false rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RenraLin.Helpers;
using RenraLin.Logging.Abstractions;
using RenraLin.Services.Favourites.Abstractions;
using RenraLin.Services.Favourites.Model;
using Xamarin.Essentials;

namespace RenraLin.Services.Favourites
{
    // A service to manage the storage and retrieval of favourite items for a specific item type. 
    // It uses preferences as the storage medium, serializing data as json and deserializing it where necessary.
    // It uses the preferences file name to control which favourites preference file is used for a given item type.
    public class FavsService<T> : IFavsService<T>
    {
        readonly ILoggingService _loggingService;
        /// <summary>
        /// Preference key for the stored list; services built with the same key read and overwrite
        /// the same data.
        /// </summary>
        readonly string _favsPreference;

        public FavsService(ILoggingService loggingService, string favsPreference)
        {
            _loggingService = loggingService;
            _favsPreference = favsPreference;
        }

        public async Task<bool> AddFav(FavItem<T> item)
        {
            if(item == null)
                return false;

            try
            {
                // The stored entry with the same Id is removed before the new one is appended, so
                // the item ends up last in the list.
                var favs = await GetFavs();
                var existingItem = favs.FirstOrDefault(v => v.Id == item.Id);
                if(existingItem != null)
                    favs.Remove(existingItem);

                item.IsFav = true;
                favs.Add(item);
                PreferencesHelper.SetObject(favs, _favsPreference);

                return true;
            }
            catch (Exception ex)
            {
                _loggingService?.LogException(ex);
                return false;
            }
        }

        public async Task<bool> AddFavs(IList<FavItem<T>> items)
        {
            if (items == null) return false;

            try
            {
                // Except compares by Id and drops any stored entry that an incoming item replaces.
                // For example, stored Ids A, B plus incoming Ids B, C saves the old A followed by
                // the new B and C. Unlike AddFav, IsFav on the incoming items is left unchanged.
                var favs = (await GetFavs()).Except(items, new FieldEqualityComparer<FavItem<T>, string>(ps => ps.Id)).ToList();
                favs.AddRange(items);
                PreferencesHelper.SetObject(favs, _favsPreference);
                return true;
            }
            catch(Exception ex)
            {
                _loggingService?.LogException(ex);
                return false;
            }
        }
        
        public async Task<bool> RemoveFav(FavItem<T> item)
        {
            // A null item passes a null id, and the overload answers that with false.
            return await RemoveFav(item?.Id);
        }

        public async Task<bool> RemoveFav(string id)
        {
            if (id == null) return false;

            try
            {
                bool result = false;

                var favs = await GetFavs();
                var existingItem = favs.FirstOrDefault(v => v.Id == id);
                // The list is saved only when an entry was removed; an unknown id returns false
                // without writing.
                if (existingItem != null)
                {
                    favs.Remove(existingItem);
                    PreferencesHelper.SetObject(favs, _favsPreference);

                    result = true;
                }

                return result;
            }
            catch (Exception ex)
            {
                _loggingService?.LogException(ex);
                return false;
            }
        }

        public Task SetIsFav(IList<FavItem<T>> items)
        {
            if(items == null || !items.Any())
            {
                return Task.CompletedTask;
            }

            return Task.Run(() =>
            {
                // ToDictionary throws if the stored list holds a repeated Id, and nothing here
                // catches that exception, so it reaches the awaiting caller. With nothing stored,
                // the items keep their current IsFav values.
                var favs = PreferencesHelper.GetObject<IEnumerable<FavItem<T>>>(_favsPreference)?.ToDictionary(ks => ks.Id);
                if(favs != null)
                    items.ToList().ForEach(i => i.IsFav = favs.ContainsKey(i.Id));
                
            });
        }

        public Task<List<FavItem<T>>> GetFavs()
        {
            return Task.Run(() => { 
                // Returns an empty list rather than null when nothing is stored.
                var favs = PreferencesHelper.GetObject<IEnumerable<FavItem<T>>>(_favsPreference)?.ToList();
                return favs ?? new List<FavItem<T>>();
            });
        }

        public async Task<bool> IsFav(FavItem<T> item)
        {
            return (await GetFavs()).Any(f => f.Id == item.Id);
        }

        public async Task<bool> RemoveAllFavs(CancellationToken token = default)
        {
            try
            {
                var favs = await GetFavs();
                // A cancelled token throws here, before the preference is removed, so the catch
                // below logs it and returns false.
                token.ThrowIfCancellationRequested();
                PreferencesHelper.Remove(_favsPreference);
                return true;
            }
            catch (Exception ex)
            {
                _loggingService?.LogException(ex);
                return false;
            }
        }
    }
}
