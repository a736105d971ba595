/*
 * Progress of defining a surface, with fixed integer values from 0 to 4.
 */
namespace CyleNor.Application.RoomScan
{
	public enum ESurfaceDefinitionState
	{
		Ready = 0,
		WaitingForFirstPoint = 1,
		WaitingForPoint = 2,
		Completing = 3,
		Complete = 4
	}
}
