/*
 * Callback shape for opening a vendor container: the vendor's serial and its selling container's
 * serial.
 */
namespace BELRIRA
{
	internal delegate void VendorContainerAckHandler(Serial vendorSerial, Serial vendorSellingSerial);
}
