/*
 * Defines an observable model with an id, text and description, whose setters go through
 * SetProperty; the id is excluded from JSON by JsonIgnore.
 */
using SQLite;
using Newtonsoft.Json;

namespace QuariDex
{
    public class Item : ObservableObject
    {
        string id = string.Empty;
        [JsonIgnore]
        public string Id
        {
            get { return id; }
            set { SetProperty(ref id, value); }
        }

        string text = string.Empty;
        public string Text
        {
            get { return text; }
            set { SetProperty(ref text, value); }
        }

        string description = string.Empty;
        public string Description
        {
            get { return description; }
            set { SetProperty(ref description, value); }
        }
    }
}
