/*
 * Carries one storage usage row as six text fields copied straight from the constructor arguments,
 * with no parsing, validation or unit conversion, so sizes and the percentage keep whatever format
 * the caller supplied.
 */
namespace ControlService.Models.ADB
{
    public class ADBDiscInfo
    {
        public string FileSystem { get; set; }
        public string Size { get; set; }
        public string Used { get; set; }
        public string Available { get; set; }
        public string UsedInPercents { get; set; }
        public string MountedOn { get; set; }

        public ADBDiscInfo(string fileSystem, string size, string used, string available, string usedInPercents, string mountedOn)
        {
            FileSystem = fileSystem;
            Size = size;
            Used = used;
            Available = available;
            UsedInPercents = usedInPercents;
            MountedOn = mountedOn;
        }
    }
}
