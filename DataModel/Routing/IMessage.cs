/*
 * Contract for messages that carry a settable cancellation token.
 */
using System.Threading;

namespace DataModel.Routing
{
	public interface IMessage
	{
		CancellationToken Token { get; set; }
	}
}
