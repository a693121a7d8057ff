/*
 * Anything that can build its own URL string.
 */
namespace Mapbox.Platform
{
	public interface IResource
	{
		string GetUrl();
	}
}
