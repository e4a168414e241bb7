/*
 * Collects points of an unmanaged type in a replaceable list, appending one point, an array (null
 * or empty is ignored), or count values read forward from a pointer, and Clear empties the list.
 */
using System.Collections.Generic;

namespace GoniometerLib.Charting;

public class PointsAdapterBase<TPoint> : GraphAdapterBase where TPoint: unmanaged
{
    public virtual List<TPoint> Points { get; set; }

    public PointsAdapterBase ()
    {
        Points = new List<TPoint>();
    }

    public virtual void Add (TPoint point) => Points.Add(point);

    public virtual void Add (TPoint[] points)
    {
        if (points != null && points.Length > 0)
            foreach (var point in points)
                Points.Add(point);
    }

    public virtual unsafe void Add (TPoint* point, int count)
    {
        while (count-- > 0)
            Points.Add(*(point++));
    }

    public override void Clear() => Points.Clear();
}
