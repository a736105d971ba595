/*
 * Declares CUdpSender callback signatures: ErrorHandler passes the sender and an exception,
 * IdleTimeTooSmallHandler only the sender.
 */
using System;

namespace CyleNor.Sensor.SystemInterface
{
	//-------------------------------------------------------------------
	// Delegates
	//-------------------------------------------------------------------

	internal delegate	void ErrorHandler(CUdpSender p_Sender, Exception p_Exception);
	internal delegate	void IdleTimeTooSmallHandler(CUdpSender p_Sender);
	
}
