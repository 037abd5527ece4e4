/*
 * Generic form of IRMHFlashController that binds a controller to its hub, input gateway, output
 * gateway, BO processor and custom service types.
 */
using MELDADEX.Communication.Flash.Components;

namespace MELDADEX.Communication.Flash.Controllers
{
	public interface IRMHFlashController<THub, TInput, TOutput, TProcessor, TCustomService> : IRMHFlashController
		where THub : class, IRMHFlashHub
		where TInput : class, IRMHFlashInputGateway
		where TOutput : class, IRMHFlashOutputGateway
		where TProcessor : class, IRMHFlashBOProcessor
		where TCustomService : class, IRMHFlashCustomService
	{
	}
}
