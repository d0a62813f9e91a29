// Stand-in for Dreamteck Splines (Dreamteck.Splines): a SplineComputer is a polyline through
// points given in its transform's local space. Point i sits at percent i / (count - 1), so each
// segment spans an equal share of the percent; Travel measures real world distance along it.
using UnityEngine;

namespace Dreamteck.Splines
{
    public class Spline
    {
        public enum Direction { Forward = 1, Backward = -1 }
    }

    public class SplineSample
    {
        public Vector3 position;
    }

    public class SplineComputer : MonoBehaviour
    {
        /// <summary>
        /// The control points in local space; at least two. The host fills them.
        /// </summary>
        public Vector3[] points = new Vector3[0];

        /// <summary>
        /// The world position at percent (0 = first point, 1 = last).
        /// </summary>
        public SplineSample Evaluate(double percent)
        {
            Vector3[] world = WorldPoints();
            int segment = Segment(percent, world.Length, out double t);
            return new SplineSample { position = Vector3.Lerp(world[segment], world[segment + 1], (float)t) };
        }

        /// <summary>
        /// The percent reached by moving distance world units from start in direction, clamped to
        /// 0..1 at the ends.
        /// </summary>
        public double Travel(double start, float distance, Spline.Direction direction = Spline.Direction.Forward)
        {
            Vector3[] world = WorldPoints();
            double[] lengths = new double[world.Length];
            for (int i = 1; i < world.Length; i++)
            {
                lengths[i] = lengths[i - 1] + Vector3.Distance(world[i - 1], world[i]);
            }

            int segment = Segment(start, world.Length, out double t);
            double target = lengths[segment] + t * (lengths[segment + 1] - lengths[segment]) + (int)direction * distance;
            double total = lengths[world.Length - 1];
            if (target >= total) return 1.0;
            if (target <= 0.0) return 0.0;

            int index = 0;
            while (lengths[index + 1] < target)
            {
                index++;
            }
            double along = (target - lengths[index]) / (lengths[index + 1] - lengths[index]);
            return (index + along) / (world.Length - 1);
        }

        private Vector3[] WorldPoints()
        {
            var world = new Vector3[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                world[i] = transform.TransformPoint(points[i]);
            }
            return world;
        }

        /// <summary>
        /// The segment holding percent and the fraction t of the way along it.
        /// </summary>
        private static int Segment(double percent, int count, out double t)
        {
            double x = System.Math.Clamp(percent, 0.0, 1.0) * (count - 1);
            int segment = System.Math.Min((int)x, count - 2);
            t = x - segment;
            return segment;
        }
    }
}
