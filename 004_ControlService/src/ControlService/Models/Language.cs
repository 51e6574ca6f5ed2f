/*
 * Language entry pairing a short code in Name with a display Title.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ControlService.Models
{
    public class Language
    {
        [JsonIgnore]
        public int Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Static, get-only list built once with seven entries. Every access returns the same list,
        /// and its entries leave Id at 0.
        /// </summary>
        public static List<Language> Languages { get; } = new List<Language>
        {
            new Language() { Name = "en", Title = "English" },
            new Language() { Name = "ru", Title = "Russian" },
            new Language() { Name = "de", Title = "German" },
            new Language() { Name = "es", Title = "Spanish" },
            new Language() { Name = "fr", Title = "French" },
            new Language() { Name = "pt", Title = "Portuguese" },
            new Language() { Name = "uk", Title = "Ukrainian" }
        };
    }
}
