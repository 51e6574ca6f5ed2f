/*
 * Fetches a page of builds with a GET to builds2/{id}/builds. The id only forms the path, while
 * the playground id becomes the query, so (7, 3) gives builds2/7/builds/?playground=3.
 */
using Talmetia.Model;
using Newtonsoft.Json;

namespace Talmetia.API.Internal.Builds
{
    /// <summary>
    /// Builds by the app
    /// </summary>
    public class BuildsRequest : GetMethod<PageContainer<Build>>
    {
        private int _id;

        [JsonProperty("playground")]
        public int PlaygroundId { get; }

        public BuildsRequest(int id, int playgroundId)
        {
            _id = id;
            PlaygroundId = playgroundId;
        }

        protected override string Uri => $"builds2/{_id}/builds";
    }
}
