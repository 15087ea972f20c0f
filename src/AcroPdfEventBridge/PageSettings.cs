/*
 * Holds one page's settings as fields behind plain get/set properties, with no validation or
 * interplay between members.
 */
namespace AcroPdfEventBridge {
    class PageSettings {

        bool locked = false;

        bool visible = false;

        bool active = false;

        /// <summary>
        /// The string fields start empty rather than null, but their setters store whatever is
        /// passed, null included.
        /// </summary>
        string url = "";

        string title = "";

        string key = "";

        bool loaded = false;

        PageMode mode = PageMode.Default;

        /// <summary>
        /// Level and Capacity accept any int, including zero and negatives, because their setters
        /// store the value as given.
        /// </summary>
        int level = 1;
        int capacity = 5;
        /// <summary>
        /// Stored inverted: IsReadOnly reads !editable and writes editable = !value, so setting
        /// IsReadOnly true leaves editable false.
        /// </summary>
        bool editable = true;
        string label = "";
        string description = "";

        public bool IsActive {
            get { return this.active; }
            set { this.active = value; }
        }

        public string Title {
            get { return this.title; }
            set { this.title = value; }
        }

        public string Url {
            get { return url; }
            set { url = value; }
        }

        public string Description {
            get { return description; }
            set { description = value; }
        }
        public string Label {
            get { return label; }
            set { label = value; }
        }

        public bool IsVisible {
            get { return visible; }
            set { visible = value; }
        }
        public bool IsLocked {
            get { return locked; }
            set { locked = value; }
        }

        public bool IsReadOnly {
            get { return !editable; }
            set { editable = !value; }
        }

        public int Level {
            get { return level; }
            set { level = value; }
        }
        public int Capacity {
            get { return capacity; }
            set { capacity = value; }
        }

        public PageMode Mode {
            get { return this.mode; }
            set { this.mode = value; }
        }
        public string Key {
            get { return key; }
            set { key = value; }
        }
        public bool IsLoaded {
            get { return loaded; }
            // Only code in the same assembly can mark a page as loaded; other callers can only
            // read it.
            internal set { loaded = value; }
        }
    }
}
