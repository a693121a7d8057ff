
/*
 * Distance metric between two points, and from a point to a box given by min and max corners.
 */
namespace KDTree
{
    public interface DistanceFunctions
    {
        double Distance(double[] p1, double[] p2);

        double DistanceToRectangle(
            double[] point, double[] min, double[] max);
    }
}
