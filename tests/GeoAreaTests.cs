/*
 * Checks GeoArea's point-in-area tests for a radius circle and for a polygon, its distance in
 * metres, and its validation of polygons and coordinates.
 */
using TeldaRex.Core.Engine;

namespace TeldaRex.Tests;

public class GeoAreaTests
{
    private static readonly double[][] Square = [[0, 0], [0, 1], [1, 1], [1, 0]];

    [Fact]
    public void PointsInsideAndOutsideCircleAndPolygon()
    {
        // With no polygon the circle is used: 0.005 degrees of latitude is about 556 m, inside
        // 1000, and 0.02 degrees is about 2.2 km, outside.
        Assert.True(GeoArea.Inside(55.755, 37.62, 55.75, 37.62, 1000, null));
        Assert.False(GeoArea.Inside(55.77, 37.62, 55.75, 37.62, 1000, null));
        Assert.True(GeoArea.Inside(0.5, 0.5, 0, 0, 0, Square));
        Assert.False(GeoArea.Inside(1.5, 0.5, 0, 0, 0, Square));
    }

    [Fact]
    public void DistanceOfOneDegreeOfLatitude()
    {
        Assert.InRange(GeoArea.Distance(10, 20, 11, 20), 111_100, 111_300);
    }

    [Fact]
    public void PolygonAndCoordinateValidation()
    {
        Assert.True(GeoArea.ValidPolygon(Square));
        // A crossing vertex order is rejected, and so are three collinear points and a polygon of
        // only two points.
        Assert.False(GeoArea.ValidPolygon([[0, 0], [1, 1], [0, 1], [1, 0]]));
        Assert.False(GeoArea.ValidPolygon([[0, 0], [1, 1], [2, 2]]));
        Assert.False(GeoArea.ValidPolygon([[0, 0], [1, 1]]));
        // Latitude 85 passes and 85.5 fails, longitude 180 passes, and NaN or infinite values
        // fail.
        Assert.True(GeoArea.Coordinate(85, 180));
        Assert.False(GeoArea.Coordinate(85.5, 0));
        Assert.False(GeoArea.Coordinate(double.NaN, 0));
        Assert.False(GeoArea.Coordinate(0, double.PositiveInfinity));
    }
}
