// Stand-in for the service's plug-in framework, written from the calls of the driver, the example and the tests.
using System;
using System.Collections.Generic;
using System.Text;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    public enum CompletionStatus { Success, BadParameter, BadTag, Network0, Network1 }

    public abstract class DeviceFactory
    {
        public const int FrameworkVersion = 2;

        protected abstract int SupportedFrameworkVersion { get; }

        public abstract Device GetNewDeviceObject(int deviceId);

        // The service refuses a factory written for another version of the framework.
        public void CheckFrameworkVersion()
        {
            if (SupportedFrameworkVersion != FrameworkVersion)
            {
                throw new NotSupportedException("The factory supports framework version " + SupportedFrameworkVersion + ", not " + FrameworkVersion);
            }
        }
    }

    public abstract class Device
    {
        private readonly Dictionary<string, TagProcessor> processors = new Dictionary<string, TagProcessor>();

        protected Device(int deviceId) {
        }

        public abstract void InitializeBatch();

        protected abstract TagProcessor GetNewTagProcessor(string tag);

        // The processor of a tag, made once and kept; null when the driver does not support the tag.
        public TagProcessor GetTagProcessor(string tag)
        {
            if (!processors.TryGetValue(tag ?? string.Empty, out var processor))
            {
                processor = processors[tag ?? string.Empty] = GetNewTagProcessor(tag);
            }
            return processor;
        }
    }

    public abstract class TagProcessor
    {
        protected TagProcessor(string tag) {
            Tag = tag;
        }

        public string Tag { get; }

        public virtual ResultFromPlugin ReadValue(IDevice device) => new ResultFromPluginJustStatus(CompletionStatus.BadTag);

        public virtual ResultFromPlugin InitializeLogConfiguration(IDevice device) => new ResultFromPluginJustStatus(CompletionStatus.BadTag);

        public virtual ResultFromPlugin PollLog(IDevice device, int maxNumberOfEntries, bool doDownload) => new ResultFromPluginJustStatus(CompletionStatus.BadTag);
    }

    public interface IDevice
    {
        ResultToPlugin Send(RequestFromPlugin request);

        ResultToPlugin[] Send(params RequestFromPlugin[] requests);
    }

    public abstract class RequestFromPlugin { }

    public class RequestFromPluginModbusRead : RequestFromPlugin
    {
        public RequestFromPluginModbusRead(ushort address, ushort length) {
            Address = address;
            Length = length;
        }
        public ushort Address { get; }
        public ushort Length { get; }
    }

    public class RequestFromPluginNativeRead : RequestFromPlugin
    {
        public RequestFromPluginNativeRead(string[] handles) {
            Handles = handles;
        }
        public string[] Handles { get; }
    }

    public class RequestFromPluginLogInfo : RequestFromPlugin
    {
        public RequestFromPluginLogInfo(string logName, int[] cookieIds) {
            CookieIds = cookieIds;
        }
        public int[] CookieIds { get; }
    }

    public class ResultToPlugin
    {
        public ResultToPlugin(CompletionStatus status) {
            Status = status;
        }
        public CompletionStatus Status { get; }
        public bool IsOkay => Status == CompletionStatus.Success;
    }

    public class ResultToPluginRegisters : ResultToPlugin
    {
        public ResultToPluginRegisters(short[] value) : base(CompletionStatus.Success) {
            Value = value;
        }
        public short[] Value { get; }
    }

    public class ResultToPluginNativeValues : ResultToPlugin
    {
        public ResultToPluginNativeValues(object[] rawValue) : base(CompletionStatus.Success) {
            RawValue = rawValue;
        }
        public object RawValue { get; }
    }

    public class ResultToPluginCookies : ResultToPlugin
    {
        public ResultToPluginCookies(Dictionary<int, int> cookies) : base(CompletionStatus.Success) {
            Cookies = cookies;
        }
        public Dictionary<int, int> Cookies { get; }
    }

    public abstract class ResultFromPlugin
    {
        protected ResultFromPlugin(CompletionStatus status, object value) {
            Status = status;
            Value = value;
        }
        public CompletionStatus Status { get; }
        public object Value { get; }
    }

    public class ResultFromPluginJustStatus : ResultFromPlugin
    {
        public ResultFromPluginJustStatus(CompletionStatus status) : base(status, null) { }
    }

    public class ResultFromPluginDouble : ResultFromPlugin
    {
        public ResultFromPluginDouble(CompletionStatus status, double value) : base(status, value) { }
    }

    public class ResultFromPluginString : ResultFromPlugin
    {
        public ResultFromPluginString(CompletionStatus status, string value) : base(status, value) { }
    }

    public class ResultFromPluginBoolean : ResultFromPlugin
    {
        public ResultFromPluginBoolean(CompletionStatus status, bool value) : base(status, value) { }
    }

    public class ResultFromPluginLogPoll : ResultFromPlugin
    {
        public ResultFromPluginLogPoll(Dictionary<int, int> cookies, int remainingEntries, ResultFromPluginRecord[] records) : base(CompletionStatus.Success, null) {
            Records = records;
        }
        public ResultFromPluginRecord[] Records { get; }
    }

    public abstract class ResultFromPluginRecord { }

    public class LogRecordEvent : ResultFromPluginRecord
    {
        public LogRecordEvent(Timestamp timestamp, int newValue, int opCode, ulong codeNumber, uint paramId, int extraInfo0,
            string tag, string oldValue, string username, string password, string description) {
            Timestamp = timestamp;
            NewValue = newValue;
            Tag = tag;
            Description = description;
        }
        public Timestamp Timestamp { get; }
        public int NewValue { get; }
        public string Tag { get; }
        public string Description { get; }
    }

    public class TimesyncInfo { }

    public class Timestamp
    {
        public Timestamp(TimesyncInfo timesyncInfo, DateTime time) {
            Time = time;
        }
        public DateTime Time { get; }
    }

    public static class ModbusUtilities
    {
        // Two ASCII characters a register, high byte first; trimmed of the NUL and space padding at its end.
        public static string GetAscii(short[] registers, bool trim)
        {
            var text = new StringBuilder();
            foreach (short register in registers)
            {
                text.Append((char)((register >> 8) & 0xFF)).Append((char)(register & 0xFF));
            }
            return trim ? text.ToString().TrimEnd('\0', ' ') : text.ToString();
        }

        public static ushort GetUInt16(short[] registers, int index) => (ushort)registers[index];

        // An IEEE-754 32-bit float from two registers, high word first.
        public static float GetFloat(short[] registers, int index) =>
            BitConverter.Int32BitsToSingle(((ushort)registers[index] << 16) | (ushort)registers[index + 1]);
    }
}
