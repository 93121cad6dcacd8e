using MELSALIO.DataAcquisition.DeviceDrivers.CL110TH110;
using MELSALIO.DataAcquisition.Udf.Plugins;
using Xunit;

namespace Tests
{
    public class DriverTests
    {
        private const string EventLog = "Event Log";
        private readonly Meter meter = new Meter();
        private readonly Device device;

        public DriverTests()
        {
            var factory = new FactoryCL110TH110();
            factory.CheckFrameworkVersion();
            device = factory.GetNewDeviceObject(1);
            device.InitializeBatch();
        }

        private ResultFromPlugin Read(string tag) => device.GetTagProcessor(tag).ReadValue(meter);

        private ResultFromPluginRecord[] Poll() => ((ResultFromPluginLogPoll)device.GetTagProcessor(EventLog).PollLog(meter, 10, true)).Records;

        private static void AssertResult(CompletionStatus status, object value, ResultFromPlugin result)
        {
            Assert.Equal(status, result.Status);
            Assert.Equal(value, result.Value);
        }

        [Fact]
        public void ReadsLqiFromRegister31160()
        {
            meter.Registers[31160] = 200;
            AssertResult(CompletionStatus.Success, 200.0, Read("CmX_Supt_LQI_Link"));
        }
    }
}
