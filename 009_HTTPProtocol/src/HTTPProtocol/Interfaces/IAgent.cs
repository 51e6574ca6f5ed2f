/*
 * Declares the asynchronous operations a caller can request from an agent: process and machine
 * control, virtual desktop and SteamVR start, stop and restart, tracking pose and multiverse data,
 * grid toggles, build checks and downloads, settings, hub transitions and audio device updates.
 * Every member returns a Task, so each result is awaited, and process-control calls report their
 * outcome through StartProcessResult rather than a bool.
 */
using Agent.Models;
using Agent.Models.SteamVR;
using HTTPProtocol.Models;
using HTTPProtocol.Models.Apps;
using HTTPProtocol.Models.Settings;
using System.Collections.Generic;
using System.Threading.Tasks;
using Valve.VR.Model;
using HmdMatrix34 = HTTPProtocol.Models.SteamVR.HmdMatrix34;
using Process = Agent.Models.ProcessDescriptor;

namespace HTTPProtocol.Interfaces
{
    public interface IAgent
    {
        Task<bool> GetPing();

        ///Tasks
        Task<bool> DeleteCalibrationFile();

        Task<bool> DeleteHubSkinFile();

        /// <summary>
        /// Process is an alias for ProcessDescriptor; starting takes the full descriptor, while
        /// stop, restart and lookup identify a process only by a guid string.
        /// </summary>
        Task<StartProcessResult> StartProcess(Process process);

        Task<StartProcessResult> StopProcess(string guid);

        Task<StartProcessResult> RestartProcess(string guid);

        Task<Process> GetProcess(string guid);

        Task RestartAgent();

        Task RestartMachine();

        Task ShutDown();

        Task<StartProcessResult> StartVirtualDesktop();

        Task<StartProcessResult> StopVirtualDestop();

        Task<StartProcessResult> RestartVirtualDestop();

        Task<StartProcessResult> StartSteamVR();

        Task<StartProcessResult> StopSteamVR();

        Task<StartProcessResult> RestartSteamVR();

        /// <summary>
        /// deviceSn defaults to null and may be omitted; both methods return the HmdMatrix34
        /// aliased to HTTPProtocol.Models.SteamVR.
        /// </summary>
        Task<HmdMatrix34> SetZeroPoseAndPlayAreaWithControllersAsync(ZeroPoseData data);
        Task<HmdMatrix34> SetZeroPoseAndPlayArea(ZeroPoseData data, string deviceSn = null);

        Task<MultiverseData> GetMultiverseData();

        /// <summary>
        /// Returns a single md5 value
        /// </summary>
        /// <param name="game"></param>
        /// <param name="build"></param>
        /// <returns></returns>
        Task<string> GetTrackingIniMD5(string game, string build);

        Task<UniverseData> GetCurrentUniverse();

        Task<bool> SetMultiverseData(MultiverseData multiverse);

        Task<bool> ResetMultiverseData();

        Task<bool> DisableGrid();

        Task<bool> EnableGrid();

        Task<Dictionary<string, List<string>>> InstalledVersions(VersionsData data);

        /// <summary>
        /// All five inputs are plain strings, so argument order is the only thing that tells app,
        /// URL, hash, IP and path apart.
        /// </summary>
        Task<string> DownloadBuild(string app, string buildUrl, string hash, string ip, string buildPath);
        
        Task<bool> UpdateSettings(AgentSettings settings);
        Task PlayHubTransition();

        Task StopPlayingHubTransition();
        Task<bool> UpdateAudioDevice(AudioDeviceInfo device);
    }
}
