/*
 * Message-only exception thrown when any manifest migration step fails.
 */
using System;

namespace ControlService.Modules.Builds
{
    public class ManifestMigrationException : Exception
    {
        public ManifestMigrationException(string message) : base(message)
        {
        }
    }
}
