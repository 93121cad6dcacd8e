/*
 * Maps each tag name to the processor that serves it. Tags starting with CmX_Supt_ get real-time
 * register reads, and the exact tag "Event Log" gets the event log processor. Any other tag, and
 * any null or empty tag, yields null.
 */
using MELSALIO.DataAcquisition.Udf.Plugins;

namespace MELSALIO.DataAcquisition.DeviceDrivers.CL110TH110
{
    public class DeviceCL110TH110 : Device
    {
        public DeviceCL110TH110(int deviceId) : base(deviceId) {
        }
        public override void InitializeBatch()
        {

        }
        protected override TagProcessor GetNewTagProcessor(string tag) {
            if(string.IsNullOrEmpty(tag))
            {
                return null;
            }
            // The prefix test is ordinal, so it is case-sensitive and ignores culture.
            if (tag.StartsWith("CmX_Supt_", System.StringComparison.Ordinal))
            {
                return  new TagProcessorRealTimeValue(tag);
            }
            if (tag == "Event Log")
            {
                return new TagProcessorEventLog(tag);
            }
            return null;
        }
    }
}
