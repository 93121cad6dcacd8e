/*
 * Turns changes in the device's communication status register into Pickup and Dropout event
 * records. Before polling, the last logged state is restored from cookie 3 through the translator.
 * PollLog does this fetch itself while InitializeLogConfiguration has not yet succeeded. Each poll
 * then checks the native enable handle and reads the validity and status registers in one send. It
 * emits at most one record, and only when the masked status calls for a state other than the last
 * one logged.
 */
using MELSALIO.DataAcquisition.Udf.Plugins;
using System;

namespace MELSALIO.DataAcquisition.DeviceDrivers.CL110TH110
{
    public sealed class TagProcessorEventLog : TagProcessor {

        private const int CauseAndEffectIon = 179306497; //Ion To Log the Event
        public const string EventLogEnableHandle = "155189250"; //Handle For Enable Event Log

        private enum CommLossState : int
        {
            NONE = 0,
            ACTIVE = 0x16, //22
            INACTIVE = 0x26 //38
        };

        /// <summary>
        /// The stored cookie value is cast straight to CommLossState. A value other than 0, 22 or
        /// 38 matches none of the state tests in PollLog, so it yields no record.
        /// </summary>
        private const int CookieId = 3;
        //Registers
        static RegInfo CommStatuRegInfo = Registers.GetRegInfo("CmX_Supt_Comm_Status");
        /// <summary>
        /// Both lookups run once for the type, and PollLog relies on both entries existing in
        /// Registers.
        /// </summary>
        static RegInfo CommStatuValidRegInfo = Registers.GetRegInfo("CmX_Supt_Comm_Status_Valid");

        /// <summary>
        /// A new instance starts at NONE, so unless a cookie restores a state, the first masked
        /// status of 0 logs a Pickup.
        /// </summary>
        private CommLossState LastLoggedState { get; set; }
        /// <summary>
        /// This is set only after a successful cookie fetch. While it is false, every PollLog
        /// retries the fetch before reading any registers.
        /// </summary>
        private bool IsCookieRetrieved { get; set; }

        public TagProcessorEventLog(string tag) : base(tag) {
        }

        public override ResultFromPlugin InitializeLogConfiguration(IDevice device)
        {
            return RetriveCookieFromTranslator(device);
        }
        private ResultFromPlugin RetriveCookieFromTranslator(IDevice device)
        {
            ResultToPlugin result = device.Send(new RequestFromPluginLogInfo(null, new int[] { CookieId }));

            // The failed send's status is passed through unchanged, and IsCookieRetrieved stays
            // false so the next poll tries again.
            if (!result.IsOkay)
            {
                return new ResultFromPluginJustStatus(result.Status);
            }
            ResultToPluginCookies cookie = result as ResultToPluginCookies;

            // A reply of any other result type counts as BadParameter.
            if (cookie == null)
            {
                return new ResultFromPluginJustStatus(CompletionStatus.BadParameter);
            }
            // A missing cookie table, or no entry for cookie 3, keeps the current state but still
            // marks the cookie as retrieved.
            if (cookie.Cookies != null && cookie.Cookies.TryGetValue(CookieId, out var cookievalue))
            {
                LastLoggedState = (CommLossState)cookievalue;
            }

            IsCookieRetrieved = true;

            return new ResultFromPluginJustStatus(CompletionStatus.Success);
        }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public override ResultFromPlugin PollLog(IDevice device, int maxNumberOfEntries, bool doDownload)
        {
            if (!IsCookieRetrieved)
            {
                // Only the Status of the fetch matters here. Any non-success ends the poll with
                // that status and no records.
                CompletionStatus status = RetriveCookieFromTranslator(device).Status;
                if (status != CompletionStatus.Success)
                {
                    return new ResultFromPluginJustStatus(status);
                }
            }

            // If the enable flag cannot be read or is not true, no registers are read and an empty
            // poll result is returned.
            if (IsEventLoggingEnabled(device)) //Event Log Enable Dropout Feature
            {
                // The code treats index 0 of the results as the validity read and index 1 as the
                // status read, matching the order of the requests.
                ResultToPlugin[] results = device.Send(new RequestFromPluginModbusRead(CommStatuValidRegInfo.Address, CommStatuValidRegInfo.Length),
                    new RequestFromPluginModbusRead(CommStatuRegInfo.Address, CommStatuRegInfo.Length)
                    );
                // A failed read or a zero validity register skips evaluation entirely and leaves
                // LastLoggedState unchanged.
                if (results[0].IsOkay && results[1].IsOkay && (results[0] as ResultToPluginRegisters).Value[0] != 0)
                {
                    LogRecordEvent logRecordEvent = null;
                    // Only the Mask bits count. With Mask 1, a raw 0x0003 gives 1 and a raw 0x0002
                    // gives 0.
                    long commStatuRegOut = ((results[1] as ResultToPluginRegisters).Value[0]) & CommStatuRegInfo.Mask;
                    if (commStatuRegOut == 0)
                    {
                        // A Pickup is raised only from NONE or INACTIVE, so repeated polls that
                        // all read 0 produce a single record.
                        if (LastLoggedState == CommLossState.NONE || LastLoggedState == CommLossState.INACTIVE)
                        {
                            CommLossState logState = CommLossState.ACTIVE;
                            // The timestamp is the host's UTC time at the moment of polling.
                            Timestamp timestamp = new Timestamp(new TimesyncInfo(), DateTime.UtcNow);
                            logRecordEvent = new LogRecordEvent(
                                            timestamp,
                                            (int)logState,//newValue
                                            3,//opCode
                                            (ulong)logState,//codeNumber
                                            (uint)logState,//paramId
                                            0, //extraInfo0
                                            CauseAndEffectIon.ToString()/*"179306497"*/,//tag
                                            "H:" + CauseAndEffectIon,//oldValue
                                            string.Empty,//username
                                            "H:" + CauseAndEffectIon,//password
                                            "Pickup"//description
                                            );
                            // Recording the new state before returning is what stops the same
                            // transition from being logged on the next poll.
                            LastLoggedState = logState;
                            return new ResultFromPluginLogPoll(null, 0, new ResultFromPluginRecord[] { logRecordEvent });

                        }

                    }
                    else if (commStatuRegOut == CommStatuRegInfo.Mask)
                    {
                        // A Dropout is logged only after an ACTIVE record. From NONE or INACTIVE,
                        // a masked value equal to Mask produces nothing.
                        if (LastLoggedState == CommLossState.ACTIVE)
                        {
                            CommLossState logState = CommLossState.INACTIVE;
                            Timestamp timestamp = new Timestamp(new TimesyncInfo(), DateTime.UtcNow);
                            //event generation based on the register value 
                            logRecordEvent = new LogRecordEvent(
                                            timestamp,
                                            (int)logState,//newValue
                                            3,//opCode
                                            (ulong)logState,//codeNumber
                                            (uint)logState,//paramId
                                            0, //extraInfo0
                                            CauseAndEffectIon.ToString()/*"179306497"*/,//tag
                                            "H:" + CauseAndEffectIon,//oldValue
                                            string.Empty,//username
                                            "H:" + CauseAndEffectIon,//password
                                            "Dropout"//description
                                            );
                            LastLoggedState = logState;
                            return new ResultFromPluginLogPoll(null, 0, new ResultFromPluginRecord[] { logRecordEvent });
                        }

                    }
                }
            }

            // Every poll that produces no new record ends here, including disabled logging and
            // failed reads.
            return new ResultFromPluginLogPoll(null, 0, null);
        }
        private static bool IsEventLoggingEnabled(IDevice device)
        {
            bool isEnabled = false;

            // Reads one native value by handle. The result is treated as an object array whose
            // first element holds the flag.
            ResultToPlugin configResult = device.Send(new RequestFromPluginNativeRead(new string[] { EventLogEnableHandle }));

            if (configResult.IsOkay)
            {
                object holderobj = ((object[])(configResult as ResultToPluginNativeValues).RawValue)[0];
                // Any value other than a boxed bool, including null, leaves logging disabled.
                if (holderobj != null && holderobj.GetType() == typeof(bool))
                {
                    isEnabled = (bool)holderobj;
                }
            }
            return isEnabled;
        }
    }
}
