/*
 * Holds a battery level as text and a powered flag parsed from text; the flag stays false when the
 * text does not parse.
 */
namespace ControlService.Models.ADB
{
    public class ADBBatteryInfo
    {
        public string Level { get; set; }
        public bool Powered { get; set; }

        public ADBBatteryInfo(string level, string powered)
        {
            if (bool.TryParse(powered, out bool result))
            {
                this.Powered = result;
            }
            this.Level = level;
        }
    }
}
