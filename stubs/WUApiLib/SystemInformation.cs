// Stand-in for the Windows Update Agent type library WUApiLib (an OS COM library, not served by any
// registry), with only what CamEasy calls: the SystemInformation object it creates by CLSID
// C01B9BA0-BEA7-41BA-B604-D0A36F469133 and its RebootRequired flag (a reboot is pending after
// updates). On Windows the COM object behind that CLSID answers through IDispatch; elsewhere no COM
// class exists and creating it fails.
using System.Runtime.InteropServices;

namespace WUApiLib
{
    [ComImport]
    [Guid("ADE87BF7-7B56-4275-8FAB-B9B0E591844B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISystemInformation
    {
        bool RebootRequired { get; }
    }

    [ComImport]
    [Guid("ADE87BF7-7B56-4275-8FAB-B9B0E591844B")]
    public interface SystemInformation : ISystemInformation
    {
    }
}
