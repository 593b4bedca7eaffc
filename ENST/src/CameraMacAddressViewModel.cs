/*
 * Reads the connected camera's Wi-Fi, WFT and Ethernet MAC addresses into bindable properties and
 * decides whether the WFT and Ethernet rows are shown. The property setters store values without
 * raising PropertyChanged, so getMacAddress assigns every value first and then raises the
 * notifications itself. Code that sets these properties directly must also call
 * NotifyPropertyChanged for the view to update.
 */
#nullable disable
using System.ComponentModel;
using com.canon.eos;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
namespace ENST
{
	public class CameraMacAddressViewModel : INotifyPropertyChanged
	{
		private string wifiMacAddress = "";
		private string wftMacAddress = "";
		private string ethernetMacAddress = "";
		private bool isVisibleEthernetMacAddress = true;
		private bool isVisibleWftMacAddress = true;

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises PropertyChanged for the given property name and does nothing when no handler is
		/// attached.
		/// </summary>
		protected void NotifyPropertyChanged(string inName)
		{
			PropertyChangedEventArgs change = new PropertyChangedEventArgs(inName);
			if (PropertyChanged != null)
			{
				PropertyChanged(this, change);
			}
		}
		public string WifiMacAddress
		{
			get { return wifiMacAddress; }
			set { wifiMacAddress = value; }
		}
		public string WftMacAddress
		{
			get { return wftMacAddress; }
			set { wftMacAddress = value; }
		}
		public string EthernetMacAddress
		{
			get { return ethernetMacAddress; }
			set { ethernetMacAddress = value; }
		}
		public bool IsVisibleEthernetMacAddress
		{
			get
			{
				return isVisibleEthernetMacAddress;
			}
			set
			{
				isVisibleEthernetMacAddress = value;
			}
		}

		public bool IsVisibleWftMacAddress
		{
			get
			{
				return isVisibleWftMacAddress;
			}
			set
			{
				isVisibleWftMacAddress = value;
			}
		}
		/// <summary>
		/// Returns 1 with nothing changed when no camera is connected, and 0 otherwise. A WFT or
		/// Ethernet address that is empty or "00:00:00:00:00:00" turns its visibility flag off, and
		/// nothing here turns a flag back on.
		/// </summary>
		public int getMacAddress()
		{
			int error = 0;

			EOSCamera camera = EOSCore.getInstance().getConnectedCamera();
			if (camera == null){
				return 1;//ERROR;
			}

			EOSData.EOSMacAddressData macAddressData = camera.getMacAddressData();

			WifiMacAddress = macAddressData.MacAddress;
			WftMacAddress = macAddressData.MacAddressWft;
			if(WftMacAddress == "00:00:00:00:00:00" || WftMacAddress == "")
			{
			    IsVisibleWftMacAddress = false;
			    NotifyPropertyChanged("IsVisibleWftMacAddress");
			}
			EthernetMacAddress = macAddressData.MacAddressEthernet;
			if(EthernetMacAddress == "00:00:00:00:00:00" || EthernetMacAddress == "")
			{
			    isVisibleEthernetMacAddress = false;
			    NotifyPropertyChanged("IsVisibleEthernetMacAddress");
			}
			NotifyPropertyChanged("WifiMacAddress");
			NotifyPropertyChanged("WftMacAddress");
			NotifyPropertyChanged("EthernetMacAddress");
			return error;
		}

		/// <summary>
		/// Releases the wireless-settings UI lock before asking the core to disconnect, and does
		/// nothing without a connected camera.
		/// </summary>
		public void Disconnect()
		{
			EOSCamera camera= EOSCore.getInstance().getConnectedCamera();
			if (camera != null){
			    camera.UIUnlock(EOSCamera.EOSLockType.WirelessSettings);
				EOSCore.getInstance().disconnectCamera(camera, 0);
			}
		}
	}
}
