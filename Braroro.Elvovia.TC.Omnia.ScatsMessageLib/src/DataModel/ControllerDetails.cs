/*
 * Plain property bag for controller identity and version data. Some values appear both as numbers
 * and as strings (serial number, software version), and nothing in this class keeps each pair in
 * step.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
    public class ControllerDetails
    {
        public int ProtocolVersion { get; set; }

        public TlcType ControllerType { get; set; }

        public int TraffVersion { get; set; }

        public int SerialNumber { get; set; }

        public int VersionNumber { get; set; }

        public int numberOfModules { get; set; }

        public string sModuleOrRevision { get; set; }

        public int binaryModule { get; set; }

        public string sSerialNumber { get; set; }

        public int TraffBuildNumber { get; set; }

        public int iSoftwareVersion { get; set; }

        public string sSoftwareVersion { get; set; }
    }
}
