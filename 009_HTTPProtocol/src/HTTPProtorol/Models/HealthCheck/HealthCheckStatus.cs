/*
 * Health check states that StringEnumConverter writes as their names, such as "Pending", rather
 * than as numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace HTTPProtorol.Models.HealthCheck
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum HealthCheckStatus
    {
        Done = 0,
        Pending = 1,
        Error = 2,
        Ready = 3
    }
}
