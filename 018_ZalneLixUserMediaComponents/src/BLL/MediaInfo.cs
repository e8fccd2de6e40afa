namespace ZalneLix.UserMediaComponents.BLL
{
    /// <summary>
    /// A user's media item (video, audio or picture) in the media table.
    /// </summary>
    public class MediaInfo
    {
        public int MediaID { get; set; }

        public int UserID { get; set; }

        /// <summary>Constants.MediaSource: uploaded from disk or given by its address.</summary>
        public int Source { get; set; }

        /// <summary>Constants.MediaType of the item.</summary>
        public int Type { get; set; }

        public string Title { get; set; }

        /// <summary>The file name in the user's folder, or the address.</summary>
        public string Item { get; set; }

        /// <summary>The item's place in the list shown (not stored).</summary>
        public int ItemIndex { get; set; }
    }
}
