/*
 * Tile cache keyed by map id and tile id, with per-map or full clearing.
 */
namespace Mapbox.Platform.Cache
{
	using Mapbox.Map;


	public interface ICache
	{
		uint MaxCacheSize { get; }
		void Add(string mapId, CanonicalTileId tileId, CacheItem item, bool replaceIfExists);
		CacheItem Get(string mapId, CanonicalTileId tileId);
		void Clear();
		void Clear(string mapId);
		void ReInit();
	}
}
