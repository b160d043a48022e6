/*
 * Base type for stored records: it holds an Id and a version value, and equates records by Id
 * alone.
 */
using System;

using Microsoft.WindowsAzure.MobileServices;

namespace RenraLin.Backend.Azure.Models
{
    public class Entity : IEquatable<Entity>
    {
        public string Id { get; set; }
        [Version]
        public string Version { get; set; }

        /// <summary>
        /// Version is ignored here, and two records whose Ids are both null compare equal.
        /// </summary>
        public bool Equals(Entity other) => other != null && Id == other.Id;
    }
}
