/// <summary>
/// Holds horizontal and vertical DPI values as two doubles.
/// </summary>
public struct Dpi
{
    public double X { get; set; }
    public double Y { get; set; }
    public Dpi(double x, double y)
    {
        X = x;
        Y = y;
    }
}
