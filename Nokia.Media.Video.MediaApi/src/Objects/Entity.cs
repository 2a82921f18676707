/*
 * Maps an entity reply from JSON, adding a type, two descriptions, thumbnails and a playable flag
 * to the id and name inherited from EntityBase. The string getters return an empty string in place
 * of null, while the setters store whatever they are given. The copy constructor copies values
 * through these getters and gives the copy its own Thumbnail object.
 */
using Newtonsoft.Json;

namespace Nokia.Media.Video.MediaApi.Objects
{
    /// <summary>
    /// Json object that holds entity
    /// </summary>
    [JsonObject]
    public class Entity : EntityBase
    {
        [JsonProperty("type")]
        public string Type
        {
            get { return type ?? string.Empty; }
            set { type = value; }
        }

        [JsonProperty("description")]
        public string Description
        {
            get { return description ?? string.Empty; }
            set { description = value; }
        }

        [JsonProperty("shortdescription")]
        public string ShortDescription
        {
            get { return shortDescription ?? string.Empty; }
            set { shortDescription = value; }
        }

        [JsonProperty("thumbnails")]
        public Thumbnail Thumbnails
        {
            get;
            set;
        }

        /// <summary>
        /// Virtual so subclasses can replace it; ProductionEntity computes it from its expiry date
        /// and ignores the setter.
        /// </summary>
        public virtual bool Playable
        {
            get { return playable; }
            set { playable = value; }
        }

        /// <summary>
        /// New empty entity.
        /// </summary>
        public Entity()
        {
            // Thumbnails starts as an empty object, so a reply without thumbnails still leaves a
            // non-null value.
            Thumbnails = new Thumbnail();
        }

        /// <summary>
        /// New entity based on another entity. The new entity is a shallow copy of the original.
        /// </summary>
        public Entity(Entity entity)
        {
            EntityId = entity.EntityId;
            // Reading through the getter means a null source value becomes an empty string in the
            // copy.
            Type = entity.Type;
            Name = entity.Name;
            Description = entity.Description;
            ShortDescription = entity.ShortDescription;
            // The read and write both dispatch virtually, so on a ProductionEntity the value is
            // computed from expiry and the assignment has no effect.
            Playable = entity.Playable;

            // This constructor does not chain to the parameterless one, so a source with null
            // Thumbnails leaves the copy's Thumbnails null.
            if (entity.Thumbnails != null)
            {
                Thumbnails = entity.Thumbnails.ShallowCopy();
            }
        }

        private string type;
        private string description;
        private string shortDescription;
        private bool playable;

        #region Helper classes

        /// <summary>
        /// Thumbnail subclass for a production.
        /// </summary>
        [JsonObject]
        public class Thumbnail
        {
            [JsonProperty("176x99")]
            public string Small
            {
                get { return small ?? string.Empty; }
                set { small = value; }
            }

            [JsonProperty("240x135")]
            public string Medium
            {
                get { return medium ?? string.Empty; }
                set { medium = value; }
            }

            [JsonProperty("320x180")]
            public string Large
            {
                get { return large ?? string.Empty; }
                set { large = value; }
            }

            [JsonProperty("480x270")]
            public string ExtraLarge
            {
                get { return extraLarge ?? string.Empty; }
                set { extraLarge = value; }
            }

            /// <summary>
            /// Provides shallow copy for the Thumbnail object.
            /// </summary>
            /// <returns>A shallow copy of the Thumbnail object.</returns>
            public Thumbnail ShallowCopy()
            {
                // MemberwiseClone copies the four string references; strings are immutable, so the
                // two objects change independently.
                return (Thumbnail)MemberwiseClone();
            }

            private string small;
            private string medium;
            private string large;
            private string extraLarge;
        }
        #endregion 
    }
}
