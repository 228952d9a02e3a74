/*
 * Callback shape receiving a whole SmsgSpeedRunData packet as it arrives.
 */
using BELRIRA.Packets;

namespace BELRIRA
{
	internal delegate void SpeedRunDataReceivedHandler(SmsgSpeedRunData p);
}
