/*
 * Declares the projector's overall state, its working mode and the source a grid comes from; each
 * enum ends with an Undefined member.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.Core.Messaging;

using CyleNor.GeoModel.Common;

using CyleNor.Application.Common;

namespace CyleNor.Application.Projector
{
	public enum EProjectorState
	{
		Defining,
		Referencing,
		Aligning,
		Projecting,
		Undefined
	}

	public
	enum EProjectorMode
	{
		Grid,
		Drawing,
		Undefined
	}

	public
	enum EProjectorGridSource
	{
		NewGrid,
		LastGrid,
		LockOntoExisting,
		Undefined
	}
}
