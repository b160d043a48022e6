/*
 * Notification data with an optional target SynoRio, position or URL, plus a copy method.
 */
namespace ObraLor.DTOs
{
    public class NotificationContext
    {
        public string Id { get; set; }
        public string SynoRioId { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public string WasteTypeId { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// True only when there is no SynoRio id, no URL and no complete position. For example,
        /// Latitude 45 with Longitude null still counts as just info.
        /// </summary>
        public bool IsJustInfo => string.IsNullOrEmpty(SynoRioId) && (!Latitude.HasValue || !Longitude.HasValue) && string.IsNullOrEmpty(Url);
        public bool IsOpened { get; set; }
        public string Message { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Copies every settable property, including IsOpened; IsJustInfo needs no copy because it
        /// is recomputed from the copied values.
        /// </summary>
        public NotificationContext Clone()
        {
            return new NotificationContext
            {
                Id = Id,
                SynoRioId = SynoRioId,
                Latitude = Latitude,
                Longitude = Longitude,
                WasteTypeId = WasteTypeId,
                Url = Url,
                IsOpened = IsOpened,
                Message = Message,
                Title = Title
            };
        }
    }
}
