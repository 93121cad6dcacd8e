/*
 * Creates a DeviceCL110TH110 for each requested device id and reports framework version 2 as
 * supported.
 */
using MELSALIO.DataAcquisition.Udf.Plugins;

namespace MELSALIO.DataAcquisition.DeviceDrivers.CL110TH110
{
    public class FactoryCL110TH110: DeviceFactory
    {
        protected override int SupportedFrameworkVersion => 2;

        public override Device GetNewDeviceObject(int deviceId) {

            return new DeviceCL110TH110(deviceId);
        }
    }
}
