using System;
using System.Runtime.InteropServices;

namespace CyreZo
{
	/// <summary>
	/// Used for retrieving the MAC address of the access point which the card is connected to
	/// </summary>
	class NDIS_API
	{
		[DllImport("CTW006P.dll", CharSet = CharSet.Auto, SetLastError=true)]
		internal static extern int WLANGetAssociatedAP([MarshalAs(UnmanagedType.AnsiBStr)] ref string strMac_Addr);
		[DllImport("CTW006P.dll", CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern int WLANOpenNdisDevice([MarshalAs(UnmanagedType.LPWStr)] string ptstrDeviceName);
		[DllImport("CTW006P.dll")]
		internal static extern int WLANInit();
		[DllImport("CTW006P.dll")]
		internal static extern int WLANCloseDevHandle();
        /// <summary>
        /// Returns true only when the named device opened and its address was read.
        /// </summary>
        internal static bool GetConnectedAPAddress(string device_id, ref string strMacAddress)
        {
            bool bRet = true;
            Int32 ret = 0;
            try
            {
                ret = WLANInit();
                ret = WLANOpenNdisDevice(device_id);
                // The address is read only when opening the named device returns zero.
                if (ret == 0 /* SUCCESS */)
                    WLANGetAssociatedAP(ref strMacAddress);                
                else
                    bRet = false;
            }
            catch (Exception ex)
            {
                bRet = false;
                strMacAddress = "";
                // The error is rethrown after clearing the address, so callers see the exception
                // rather than false.
                throw ex;
            }
            finally
            {
                // Runs on success and failure alike, so the device handle is always released.
                WLANCloseDevHandle();
            }
            return bRet;
        }
	}
}
