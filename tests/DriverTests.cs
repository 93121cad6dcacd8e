/*
 * These tests drive the CL110TH110 driver against the in-memory Meter. Each test gets a newly
 * built device from the factory, because xUnit creates a new instance of the class for every test.
 * A test sets the meter's registers, native values, cookies or link status, then reads tags or
 * polls "Event Log" and checks the status and value it gets back. The event log processor keeps
 * its state between polls, so the order of register changes and polls within a test matters.
 */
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

        /// <summary>
        /// The cast makes a poll that answers with anything other than a log poll result fail the
        /// test with InvalidCastException.
        /// </summary>
        private ResultFromPluginRecord[] Poll() => ((ResultFromPluginLogPoll)device.GetTagProcessor(EventLog).PollLog(meter, 10, true)).Records;

        private void AssertLogged(string description, int newValue)
        {
            var record = Assert.IsType<LogRecordEvent>(Assert.Single(Poll()));
            // Comparing one tuple reports all three fields in a single failure message.
            Assert.Equal((description, newValue, "179306497"), (record.Description, record.NewValue, record.Tag));
        }

        private static void AssertResult(CompletionStatus status, object value, ResultFromPlugin result)
        {
            Assert.Equal(status, result.Status);
            Assert.Equal(value, result.Value);
        }

        [Fact]
        public void ReadsLqiFromRegister31160()
        {
            meter.Registers[31160] = 200;
            // The expected value must be 200.0 rather than 200, because Assert.Equal on objects
            // compares boxed values of the same type.
            AssertResult(CompletionStatus.Success, 200.0, Read("CmX_Supt_LQI_Link"));
        }

        [Fact]
        public void GivesEachSupportedTagOneKeptProcessor()
        {
            Assert.IsType<TagProcessorRealTimeValue>(device.GetTagProcessor("CmX_Supt_PER_Link"));
            Assert.IsType<TagProcessorEventLog>(device.GetTagProcessor(EventLog));
            // A second lookup must return the same instance, because the event log processor's
            // state lives in it.
            Assert.Same(device.GetTagProcessor(EventLog), device.GetTagProcessor(EventLog));
            Assert.Null(device.GetTagProcessor(""));
            Assert.Null(device.GetTagProcessor("Comm_Status"));
        }

        [Fact]
        public void ReadsAsciiBooleanAndFloatRegisters()
        {
            // Ten registers from 31000 hold the name at two characters each; the zero padding
            // after CL110 is dropped on reading.
            short[] name = { 0x434C, 0x3131, 0x3000, 0, 0, 0, 0, 0, 0, 0 };
            for (int i = 0; i < name.Length; i++)
            {
                meter.Registers[31000 + i] = name[i];
            }
            AssertResult(CompletionStatus.Success, "CL110", Read("CmX_Supt_FAC1_Device_Name"));
            meter.Registers[31145] = 1;
            AssertResult(CompletionStatus.Success, true, Read("CmX_Supt_Comm_Status"));
            meter.Registers[31145] = unchecked((short)0xFFFE);
            // 1 reads true, while 0xFFFE, whose low bit is clear, reads false.
            AssertResult(CompletionStatus.Success, false, Read("CmX_Supt_Comm_Status"));
            // 0xC28D0000 as a float has sign 1, exponent 6 and mantissa 1.1015625, which gives
            // -70.5 exactly.
            meter.Registers[31158] = unchecked((short)0xC28D);
            meter.Registers[31159] = 0;
            AssertResult(CompletionStatus.Success, -70.5, Read("CmX_Supt_RSSI_Link"));
        }

        [Fact]
        public void ReadsValidityZeroAndOtherTagsBadOnLostLinkAndPassesOtherFailuresOn()
        {
            foreach (var lost in new[] { CompletionStatus.Network0, CompletionStatus.Network1 })
            {
                meter.Link = lost;
                // While the link is lost, the validity tag still succeeds and reads 0, but other
                // tags turn into BadTag.
                AssertResult(CompletionStatus.Success, 0.0, Read("CmX_Supt_Comm_Status_Valid"));
                AssertResult(CompletionStatus.BadTag, null, Read("CmX_Supt_PER_Link"));
            }
            meter.Link = CompletionStatus.Success;
            // With the link up but no registers set, the meter answers BadParameter and the driver
            // passes it on.
            AssertResult(CompletionStatus.BadParameter, null, Read("CmX_Supt_PER_Link"));
            // A tag with the CmX_Supt_ prefix that the driver does not know still gets a
            // processor, but it reads BadTag.
            AssertResult(CompletionStatus.BadTag, null, Read("CmX_Supt_Unknown"));
        }

        [Fact]
        public void LogsOnePickupOnCommLossAndOneDropoutOnRecovery()
        {
            meter.NativeValues[TagProcessorEventLog.EventLogEnableHandle] = true;
            meter.Registers[31144] = 1;
            meter.Registers[31145] = 0;
            AssertLogged("Pickup", 22);
            // A second poll with no change in status returns null Records, so each change is
            // logged only once.
            Assert.Null(Poll());
            meter.Registers[31145] = 1;
            AssertLogged("Dropout", 38);
            Assert.Null(Poll());
            meter.Registers[31145] = 0;
            AssertLogged("Pickup", 22);
        }

        [Fact]
        public void LogsNothingWhenLoggingIsOffOrStatusInvalid()
        {
            meter.Registers[31144] = 1;
            meter.Registers[31145] = 0;
            // Nothing has been logged yet, because no enable value has been set on the meter.
            Assert.Null(Poll());
            meter.NativeValues[TagProcessorEventLog.EventLogEnableHandle] = false;
            Assert.Null(Poll());
            meter.NativeValues[TagProcessorEventLog.EventLogEnableHandle] = true;
            // Register 31144 set to 0 marks the status as invalid, so even a loss read from 31145
            // logs nothing.
            meter.Registers[31144] = 0;
            Assert.Null(Poll());
        }

        [Fact]
        public void ResumesFromCookieAndPassesOnItsFailure()
        {
            meter.Link = CompletionStatus.Network1;
            TagProcessor processor = device.GetTagProcessor(EventLog);
            AssertResult(CompletionStatus.Network1, null, processor.InitializeLogConfiguration(meter));
            AssertResult(CompletionStatus.Network1, null, processor.PollLog(meter, 10, true));
            meter.Link = CompletionStatus.Success;
            // Cookie 3 holds 22, the Pickup code, so after initialisation the processor acts as if
            // the loss were already logged. The next poll adds nothing, and only the recovery logs
            // a Dropout.
            meter.Cookies[3] = 22;
            meter.NativeValues[TagProcessorEventLog.EventLogEnableHandle] = true;
            meter.Registers[31144] = 1;
            meter.Registers[31145] = 0;
            AssertResult(CompletionStatus.Success, null, processor.InitializeLogConfiguration(meter));
            Assert.Null(Poll());
            meter.Registers[31145] = 1;
            AssertLogged("Dropout", 38);
        }
    }
}
