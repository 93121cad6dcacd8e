/*
 * Holds a fixed table from tag name to Modbus register layout, which both tag processors look up
 * by tag.
 */
using System.Collections.Generic;

namespace MELSALIO.DataAcquisition.DeviceDrivers.CL110TH110
{
    public static class Registers
    {
        /// <summary>
        /// Length counts 16-bit registers, so F32 entries span two and the ASCII name spans ten.
        /// Mask selects the bits tested for Boolean entries.
        /// </summary>
        static Dictionary<string, RegInfo> RegisterList = new Dictionary<string, RegInfo>
        {
            { "CmX_Supt_FAC1_Device_Name", new RegInfo { Address =31000, Length = 10,RegType="ASCII"} },
            { "CmX_Supt_Comm_Status", new RegInfo { Address =31145, Length = 1,  RegType="Boolean" , Mask =1} },
            { "CmX_Supt_Comm_Status_Valid", new RegInfo { Address =31144, Length = 1,  RegType="UNIT16",IsValidityReg = true } },
            { "CmX_Supt_PER_Link", new RegInfo { Address =31156, Length = 2,  RegType="F32" } },
            { "CmX_Supt_RSSI_Link", new RegInfo { Address =31158, Length = 2,  RegType="F32" } },
            { "CmX_Supt_LQI_Link", new RegInfo { Address =31160, Length = 1,  RegType="UNIT16" } }
        };
        /// <summary>
        /// An unknown tag returns null rather than throwing. A null tag throws, because
        /// Dictionary.TryGetValue rejects null keys.
        /// </summary>
        public static RegInfo GetRegInfo(string tag)
        {
            if (RegisterList.TryGetValue(tag, out var reginfo))
            {
                return reginfo;
            }
            return null;
        }
    }
    
    public class RegInfo
    {
        public ushort Address { get; set; }
        public ushort Length { get; set; }
        public string RegType { get; set; }
        public uint Mask { get; set; }
        /// <summary>
        /// When set, a network failure while reading this register reports 0 instead of BadTag.
        /// </summary>
        public bool IsValidityReg { get; set; }
    }
}
