/*
 * Reads one tag's value live from the device. It looks up the tag's register layout, sends a
 * Modbus read of that range, and decodes the registers by RegType into a string, number or boolean
 * result. Tags missing from the table, and entries with an unrecognised RegType, give BadTag.
 */
using MELSALIO.DataAcquisition.Udf.Plugins;

namespace MELSALIO.DataAcquisition.DeviceDrivers.CL110TH110
{
    public sealed class TagProcessorRealTimeValue : TagProcessor {

        public TagProcessorRealTimeValue(string tag) : base(tag) {
        }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public override ResultFromPlugin ReadValue(IDevice device)
        {
            RegInfo regInfo = Registers.GetRegInfo(Tag);
            if (regInfo != null)
            {
                ResultToPlugin result = device.Send(new RequestFromPluginModbusRead(regInfo.Address, regInfo.Length));
                if (!result.IsOkay)
                {
                    // Network0 and Network1 failures become BadTag, except for validity registers,
                    // which report a successful 0 instead. Every other failure status is returned
                    // unchanged.
                    if (result.Status == CompletionStatus.Network0 || result.Status == CompletionStatus.Network1)
                    {
                        if(regInfo.IsValidityReg)
                        {
                            return new ResultFromPluginDouble(CompletionStatus.Success, 0);
                        }
                        return new ResultFromPluginJustStatus(CompletionStatus.BadTag);
                    }
                    return new ResultFromPluginJustStatus(result.Status);
                }
                
                short[] reg = (result as ResultToPluginRegisters).Value;
                

                // RegType must match one of these exact strings. An entry with any other type
                // falls through to BadTag.
                switch (regInfo.RegType)
                {
                    case "ASCII":
                        {
                            return new ResultFromPluginString(CompletionStatus.Success, ModbusUtilities.GetAscii(reg, true));
                        }
                    case "UNIT16":
                        {
                            return new ResultFromPluginDouble(CompletionStatus.Success, ModbusUtilities.GetUInt16(reg, 0));
                        }
                    case "F32":
                        {
                            return new ResultFromPluginDouble(CompletionStatus.Success, ModbusUtilities.GetFloat(reg, 0));
                        }
                    case "Boolean":
                        {
                            uint bitAndValue = ModbusUtilities.GetUInt16(reg, 0);
                            // The result is true only when every Mask bit is set. With Mask 1, a
                            // raw 0x0005 gives true and a raw 0x0004 gives false.
                            return new ResultFromPluginBoolean(CompletionStatus.Success, (bitAndValue & regInfo.Mask) == regInfo.Mask  ? true : false); ;
                        }
                }
                
            }
            return new ResultFromPluginJustStatus(CompletionStatus.BadTag);
        }
        
    }
}
