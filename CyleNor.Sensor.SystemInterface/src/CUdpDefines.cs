using System;

namespace CyleNor.Sensor.SystemInterface
{
	//-------------------------------------------------------------------
	// Delegates
	//-------------------------------------------------------------------

	internal delegate void DatagramReceivedHandler(CUdpSender p_Sender, Byte[] p_Buffer, Int32 p_Size);
}
