/*
 * Wraps the generated gRPC TalmetiaService client with a per-call deadline and retries. Each
 * public method hands a lambda to ExecAsync. ExecAsync builds fresh CallOptions per attempt from
 * the constructor's timeout and cancellation token, swallows failures and returns default once
 * attempts run out. Dispose shuts the channel down and logs any error.
 */
using Grpc.Core;
using Talmetia.Model.Service.V1;
using System;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf.WellKnownTypes;
using Newtonsoft.Json;
using static Grpc.Core.Metadata;
using Newtonsoft.Json.Serialization;
using Google.Protobuf;
using HTTPProtocol.Logs;
using Newtonsoft.Json.Linq;
using System.Threading.Channels;

namespace ControlService.Models
{
    internal class TalmetiaServiceClientEx : TalmetiaService.TalmetiaServiceClient, IDisposable
    {
        private readonly Grpc.Core.Channel _channel;
        private readonly CancellationToken _token;
        /// <summary>
        /// Deadline for each attempt, in milliseconds.
        /// </summary>
        private readonly uint _timeout;
        /// <summary>
        /// With the loop in ExecAsync this allows two attempts in total.
        /// </summary>
        private const byte DefaultRetryNumber = 1;
        private readonly Serilog.ILogger log = Serilog.Log.ForContext<TalmetiaServiceClientEx>().ForContext("Location", Startup.CurrentLocationGid);
        private static readonly Google.Protobuf.WellKnownTypes.Empty EmptyParam = new Google.Protobuf.WellKnownTypes.Empty();

        public TalmetiaServiceClientEx(Grpc.Core.Channel channel, uint timeout, CancellationToken token) : base(channel)
        {
            _channel = channel;
            _timeout = timeout;
            _token = token;
        }

        public async Task<bool> StartActivityAsync(PackageInfo package)
        {
            StartActivityResponse result = await ExecAsync(r => base.StartActivityAsync(package, r), DefaultRetryNumber);
            // False when every attempt failed and ExecAsync returned null.
            return result?.IsStarted ?? false;
        }
        public async Task<DeviceInfo> GetDeviceInfoAsync()
        {
            DeviceInfo result = await ExecAsync(r => this.GetDeviceInfoAsync(EmptyParam, r), DefaultRetryNumber);
            return result;
        }

        public async Task<SoftwareInfo> GetSoftwareInfoAsync()
        {
            SoftwareInfo result = await ExecAsync(r => this.GetSoftwareInfoAsync(EmptyParam, r), DefaultRetryNumber);
            return result;
        }


        /// <summary>
        /// With numRetries 1: the attempt at numTry 0 fails and numTry becomes 1. Since 1 &lt;= 1
        /// it tries again, and if that fails numTry is 2 and default is returned. Cancellation and
        /// RPC errors are caught alike, so a cancelled token makes each attempt fail.
        /// </summary>
        private async Task<T> ExecAsync<T>(Func<CallOptions, AsyncUnaryCall<T>> func, byte numRetries = 1)
        {
            byte numTry = 0;
            do
            {
                try
                {
                    DateTime now = DateTime.UtcNow;
                    // The deadline is recomputed per attempt, so a retry gets the full timeout
                    // again.
                    var options = new CallOptions(null, now.AddMilliseconds((double)_timeout), _token);
                    var res = await func(options);
                    return res;
                }
                catch
                {
                }
                finally
                {
                    numTry++;
                }
            } while (numTry <= numRetries);

            return default;
        }

        /// <summary>
        /// Errors from ShutdownAsync are logged, not thrown.
        /// </summary>
        public async void Dispose()
        {
            try
            {
                await _channel.ShutdownAsync();
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }
    }
}
