/*
 * Persisted record holding only a 64-bit Id; LocalPlaygroundSettings keeps a list of these.
 */
using Newtonsoft.Json;

namespace ControlService.Models
{
    public class Child
    {
        public long Id { get; set; }
    }
}
