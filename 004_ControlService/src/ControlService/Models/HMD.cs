/*
 * Data holder with public fields for a name, a Guid identifier and a type string.
 */
using System;

namespace ControlService.Models
{
    public class HMD
    {
        public string Name;
        public Guid Id;
        public string Type;
    }
}
