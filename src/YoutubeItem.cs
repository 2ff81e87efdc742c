/*
 * Holds one video's details and its five thumbnail URLs, filled from the video details JSON. Title
 * is stored upper-cased, so "Core day" reads back as "CORE DAY". Assigning a null title throws.
 */
using System;

namespace QuariDex
{
    public class YoutubeItem
    {
        public string VideoId { get; set; }
        private string _title;
        public string Title {
            get
            {
                return _title;
            }
            set
            {   
                _title = value.ToUpper();
            }
        }
        public string Description { get; set; }

        public string DefaultThumbnailUrl { get; set; }
        public string MediumThumbnailUrl { get; set; }
        public string HighThumbnailUrl { get; set; }
        public string StandardThumbnailUrl { get; set; }
        public string MaxResThumbnailUrl { get; set; }
    }
}
