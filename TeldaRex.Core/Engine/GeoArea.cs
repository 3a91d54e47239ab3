/*
 * Pure geometry for zones given either as a circle (a centre plus a radius in metres) or as a
 * polygon of [lat, lon] vertex pairs. A null polygon means a circle zone both in ValidPolygon and
 * in Inside.
 */
namespace TeldaRex.Core.Engine;

/// <summary>
/// Геогеометрия зоны на чистом алгоритме: круг (центр+радиус) или полигон.
/// </summary>
public static class GeoArea
{
    /// <summary>
    /// NaN and infinities fail IsFinite, and latitude is limited to ±85 rather than ±90.
    /// </summary>
    public static bool Coordinate(double lat, double lon) =>
        double.IsFinite(lat) && double.IsFinite(lon) && lat is >= -85 and <= 85 && lon is >= -180 and <= 180;

    public static bool ValidPolygon(double[][]? p)
    {
        if (p is null) return true;
        if (p.Length is < 3 or > 100 || p.Any(v => v.Length != 2 || !Coordinate(v[0], v[1]))) return false;
        // The shoelace sum equals twice the signed area in degree units; a value near zero means
        // the vertices are collinear or coincide.
        double a = 0; for (int i = 0; i < p.Length; i++) { var c = p[i]; var n = p[(i + 1) % p.Length]; a += c[1] * n[0] - n[1] * c[0]; }
        if (Math.Abs(a) < 1e-10) return false;
        // Every pair of non-adjacent edges is tested for crossing. j starts at i+2, and the
        // first/last pair is skipped because those edges share vertex 0. A product ≤ 0 means the
        // endpoints straddle or touch the other edge's line, so touching edges are also rejected.
        for (int i = 0; i < p.Length; i++)
            for (int j = i + 2; j < p.Length; j++)
                if ((i != 0 || j != p.Length - 1) &&
                    Cross(p[i], p[(i + 1) % p.Length], p[j]) *
                    Cross(p[i], p[(i + 1) % p.Length], p[(j + 1) % p.Length]) <= 0 &&
                    Cross(p[j], p[(j + 1) % p.Length], p[i]) *
                    Cross(p[j], p[(j + 1) % p.Length], p[(i + 1) % p.Length]) <= 0)
                    return false;
        return true;
    }
    /// <summary>
    /// The sign of this cross product says which side of line ab point c lies on.
    /// </summary>
    private static double Cross(double[] a, double[] b, double[] c) =>
        (b[0] - a[0]) * (c[1] - a[1]) - (b[1] - a[1]) * (c[0] - a[0]);

    public static bool Inside(double lat, double lon, double centerLat, double centerLon, double radius,
        double[][]? polygon)
    {
        if (polygon is null) return Distance(lat, lon, centerLat, centerLon) <= radius;
        bool inside = false;
        for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
        {
            var pi = polygon[i]; var pj = polygon[j];
            // This is an even-odd ray cast. An edge counts only if it spans the point's latitude,
            // which also guarantees pj[0] ≠ pi[0], so the division never divides by zero.
            if (pi[0] > lat != pj[0] > lat &&
                lon < (pj[1] - pi[1]) * (lat - pi[0]) / (pj[0] - pi[0]) + pi[1])
                inside = !inside;
        }
        return inside;
    }

    /// <summary>Дистанция в метрах по сфере (haversine, Земля 6 371 км).</summary>
    public static double Distance(double lat, double lon, double lat2, double lon2)
    {
        const double deg = Math.PI / 180;
        double a =
            Math.Pow(Math.Sin((lat2 - lat) * deg / 2), 2) +
            Math.Cos(lat * deg) * Math.Cos(lat2 * deg) *
            Math.Pow(Math.Sin((lon2 - lon) * deg / 2), 2);
        // Max(0, …) stops rounding from pushing a above 1 into the square root of a negative. One
        // degree of latitude gives 6371000·π/180 ≈ 111195 m.
        return 2 * 6371000 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(Math.Max(0, 1 - a)));
    }
}
