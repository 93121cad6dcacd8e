// Stand-in for the meter that the service talks to: it answers the driver's requests from values held in memory.
using System;
using System.Collections.Generic;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    public class Meter : IDevice
    {
        public Dictionary<int, short> Registers { get; } = new Dictionary<int, short>();
        public Dictionary<string, object> NativeValues { get; } = new Dictionary<string, object>();
        public Dictionary<int, int> Cookies { get; } = new Dictionary<int, int>();

        // Any status but Success is a failed link, given as the answer to every request.
        public CompletionStatus Link { get; set; } = CompletionStatus.Success;

        public ResultToPlugin Send(RequestFromPlugin request)
        {
            if (Link != CompletionStatus.Success)
            {
                return new ResultToPlugin(Link);
            }
            switch (request)
            {
                case RequestFromPluginModbusRead read:
                    var value = new short[read.Length];
                    for (int i = 0; i < value.Length; i++)
                    {
                        if (!Registers.TryGetValue(read.Address + i, out value[i]))
                        {
                            return new ResultToPlugin(CompletionStatus.BadParameter);
                        }
                    }
                    return new ResultToPluginRegisters(value);
                case RequestFromPluginNativeRead native:
                    return new ResultToPluginNativeValues(Array.ConvertAll(native.Handles, handle => NativeValues.GetValueOrDefault(handle)));
                case RequestFromPluginLogInfo logInfo:
                    var cookies = new Dictionary<int, int>();
                    foreach (int id in logInfo.CookieIds)
                    {
                        if (Cookies.TryGetValue(id, out int cookie))
                        {
                            cookies[id] = cookie;
                        }
                    }
                    return new ResultToPluginCookies(cookies);
            }
            return new ResultToPlugin(CompletionStatus.BadParameter);
        }

        public ResultToPlugin[] Send(params RequestFromPlugin[] requests) => Array.ConvertAll(requests, Send);
    }
}
