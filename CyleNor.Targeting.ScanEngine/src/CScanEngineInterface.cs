namespace CyleNor.Targeting.ScanEngine
{
	using CyleNor.Core.AsyncSubsystem;

	/// <summary>Delegation class for scan completing event.</summary>
	/// <param name="p_Sender">The sender of the event.</param>
	public delegate void ScanCompletingHandler(CScanEngineInterface p_Sender);

}
