/*
 * Starts a URI request, returns a cancellable handle and delivers the Response to a callback.
 */
using System;
using Mapbox.Unity.Utilities;

namespace Mapbox.Platform
{
	using Map;


	public interface IFileSource
	{
		IAsyncRequest Request(string uri, Action<Response> callback, int timeout = 10, CanonicalTileId tileId = new CanonicalTileId(), string mapId = null);
	}
}
