/*
 * Collects angle samples through Add and returns a smoothed value from Calculate.
 */
namespace Mapbox.Unity.Location
{
	public interface IAngleSmoothing
	{
		void Add(double angle);
		double Calculate();
	}
}
