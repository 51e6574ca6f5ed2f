/*
 * Supplies an app's language choices without contacting the server. GetAsync is overridden to
 * return a fixed list of seven language codes with English titles, as an already completed task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Talmetia.Model;

namespace Talmetia.API.Internal.App
{
    public class GetAppLanguage : GetMethod<List<Language>>
    {
        public GetAppLanguage(long appId)
        {
            Uri = $"apps/{appId}/builds";
        }

        public GetAppLanguage(AppInfo app) : this(app.Id)
        {
        }

        protected override string Uri { get; }

        /// <summary>
        /// No request is built or sent, whatever the arguments, so retries, cache control and
        /// timeouts never apply. Each call builds a new list, so a caller may change the one it
        /// gets.
        /// </summary>
        public override Task<List<Language>> GetAsync(bool needDispose = true, int maxRetries = 5, Microsoft.Extensions.Logging.ILogger log = null,
            bool forceRefresh = false, bool addSlash = true)
        {
            var result = new List<Language>()
            {
                new Language() {Name = "ru", Title = "Russian"},
                new Language() {Name = "en", Title = "English"},
                new Language() {Name = "de", Title = "German"},
                new Language() {Name = "es", Title = "Spanish"},
                new Language() {Name = "fr", Title = "French"},
                new Language() {Name = "pt", Title = "Portuguese"},
                new Language() {Name = "uk", Title = "Ukrainian"},
            };
            return Task.FromResult(result);
        }
    }
}
