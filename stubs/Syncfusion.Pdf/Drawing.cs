// Stand-in for the Syncfusion.Drawing types that Syncfusion.Pdf's callers use (PointF, SizeF, RectangleF, Color).
namespace Syncfusion.Drawing;

public struct PointF(float x, float y)
{
    public float X { get; set; } = x;
    public float Y { get; set; } = y;
}

public struct SizeF(float width, float height)
{
    public float Width { get; set; } = width;
    public float Height { get; set; } = height;
}

/// <summary>
/// Holds no coordinates in this stub, unlike Syncfusion's RectangleF, which has X, Y, Width and
/// Height.
/// </summary>
public struct RectangleF
{
    public static readonly RectangleF Empty;
}

public struct Color
{
    public byte A { get; init; }
    public byte R { get; init; }
    public byte G { get; init; }
    public byte B { get; init; }

    public static Color FromArgb(int alpha, int red, int green, int blue) => new() { A = (byte)alpha, R = (byte)red, G = (byte)green, B = (byte)blue };
}
