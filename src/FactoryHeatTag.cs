/*
 * Creates one DeviceHeatTag per device id for the plugin framework and declares framework version
 * 2.
 */
namespace MELSALIO.DataAcquisition.DeviceDrivers.HeatTag
{
    using MELSALIO.DataAcquisition.Udf.Plugins;

    public class FactoryHeatTag : DeviceFactory
    {
        protected override int SupportedFrameworkVersion
        {
            get { return 2; }
        }

        public override Device GetNewDeviceObject(int deviceId)
        {
            return new DeviceHeatTag(deviceId);
        }
    }
}
