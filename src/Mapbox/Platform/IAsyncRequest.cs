/*
 * Handle to a running request: a completion flag, cancellation and the HTTP request type.
 */
using Mapbox.Unity.Utilities;


namespace Mapbox.Platform
{
	public interface IAsyncRequest
	{
		bool IsCompleted { get; }
		void Cancel();
		HttpRequestType RequestType { get; }
	}
}
