/*
 * Persisted location with Id, Gid and name. Playgrounds has no initializer and is null until
 * assigned.
 */
using System.Collections.Generic;

namespace ControlService.Models
{
    public class Location
    {
        public int Id { get; set; }
        public int Gid { get; set; }
        public string Name { get; set; }
        public List<Playground> Playgrounds { get; set; }
    }
}
