using Agent.Models;
using Agent.Models.SteamVR;
using HTTPProtorol.Models;
using HTTPProtorol.Models.Apps;
using HTTPProtorol.Models.Settings;
using HTTPProtorol.Models.SteamVR;
using System.Collections.Generic;
using System.Threading.Tasks;
using Valve.VR.Model;

namespace HTTPProtorol.Interfaces
{
    /// <summary>
    /// Remote operations on a guest agent, all asynchronous. StopProcess, RestartProcess and
    /// GetProcess take the guid of a process, while StartProcess takes a full descriptor. The stop
    /// and restart calls also report back through StartProcessResult. Both zero-pose methods return
    /// the updated HMD pose as the HTTPProtorol.Models.SteamVR.HmdMatrix34 type. That type is fully
    /// qualified because Valve.VR.Model is also imported. SetZeroPoseAndPlayArea takes an optional
    /// deviceSn that defaults to null. GetTrackingIniMD5 takes a three-letter game code and a
    /// two-digit build code.
    /// </summary>
    public interface IAgent
    {
        /// <summary>
        /// Sends a ping operation to the agent
        /// </summary>
        Task<bool> GetPing();

        /// <summary>
        /// Deletes calibration file
        /// </summary>
        Task<bool> DeleteCalibrationFile();

        /// <summary>
        /// Deletes the hub skin file
        /// </summary>
        Task<bool> DeleteHubSkinFile();

        /// <summary>
        /// Starts a process in the guest agent
        /// </summary>
        Task<StartProcessResult> StartProcess(ProcessDescriptor process);

        /// <summary>
        /// Stops a process in the guest agent
        /// </summary>
        Task<StartProcessResult> StopProcess(string guid);

        /// <summary>
        /// RestartProcess
        /// </summary>
        Task<StartProcessResult> RestartProcess(string guid);

        /// <summary>
        /// GetProcess
        /// </summary>
        Task<ProcessDescriptor> GetProcess(string guid);

        /// <summary>
        /// RestartAgent
        /// </summary>
        Task RestartAgent();

        /// <summary>
        /// RestartMachine
        /// </summary>
        Task RestartMachine();

        /// <summary>
        /// ShutDown
        /// </summary>
        Task ShutDown();

        /// <summary>
        /// StartVirtualDestop will start virtual desktop
        /// </summary>
        Task<StartProcessResult> StartVirtualDestop();

        /// <summary>
        /// StopVirtualDestop
        /// </summary>
        Task<StartProcessResult> StopVirtualDestop();

        /// <summary>
        /// RestartVirtualDestop
        /// </summary>
        Task<StartProcessResult> RestartVirtualDestop();

        /// <summary>
        /// StartSteamVR
        /// </summary>
        Task<StartProcessResult> StartSteamVR();

        /// <summary>
        /// StopSteamVR
        /// </summary>
        Task<StartProcessResult> StopSteamVR();

        /// <summary>
        /// RestartSteamVR
        /// </summary>
        Task<StartProcessResult> RestartSteamVR();

        /// <summary>
        /// Forces SteamVR to update the ZeroPose based on the HMDZeroPose passed in.
        /// Returns updated HMDZeroPose.
        /// </summary>
        Task<HTTPProtorol.Models.SteamVR.HmdMatrix34> SetZeroPoseAndPlayAreaWithControllersAsync(ZeroPoseData data);

        /// <summary>
        /// Forces SteamVR to update the ZeroPose based on the HMDZeroPose passed in.
        /// Returns updated HMDZeroPose.
        /// </summary>
        Task<HTTPProtorol.Models.SteamVR.HmdMatrix34> SetZeroPoseAndPlayArea(ZeroPoseData data, string deviceSn = null);

        /// <summary>
        /// Get multiverse data from the set trackind config file
        /// </summary>
        Task<MultiverseData> GetMultiverseData();
        
        /// <summary>
        /// Gets the MD5 for a precalibration ini file
        /// This is used to check already applied precalibration profiles
        /// </summary>
        /// <param name="game">3 Letter code game name</param>
        /// <param name="build">2 Vesion Digit code</param>
        /// <returns>MD5 for said precalibration file</returns>
        Task<string> GetTrackingIniMD5(string game, string build);

        /// <summary>
        /// Gets the current universe of the lighthouses
        /// </summary>
        Task<UniverseData> GetCurrentUniverse();

        /// <summary>
        /// Set the Multiverse data from a SteamVR multiverse file
        /// </summary>
        Task<bool> SetMultiverseData(MultiverseData multiverse);

        /// <summary>
        /// Resets the multiverse data
        /// </summary>
        Task<bool> ResetMultiverseData();

        /// <summary>
        /// Disable grid
        /// </summary>
        Task<bool> DisableGrid();

        /// <summary>
        /// Enable grid
        /// </summary>
        Task<bool> EnableGrid();

        /// <summary>
        /// Get Installed versions without protocol wrapper
        /// </summary>
        Task<Dictionary<string, List<string>>> InstalledVersions(VersionsData data);

        /// <summary>
        /// Download a build from the server
        /// </summary>
        Task DownloadBuild(string app, string buildUrl, string hash, string ip);

        /// <summary>
        /// Updates the settings
        /// </summary>
        Task<bool> UpdateSettings(AgentSettings settings);

        /// <summary>
        /// Plays back the hubtransition video
        /// </summary>
        Task PlayHubTransition();

        /// <summary>
        /// Stops playing the hubtransition video
        /// </summary>
        Task StopPlayingHubTransition();

        /// <summary>
        /// Updates default audio device
        /// </summary>
        Task<bool> UpdateAudioDevice(AudioDeviceInfo device);
    }
}
