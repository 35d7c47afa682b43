// Stand-in for Revit's API (RevitAPI.dll): geometry with real math, in feet.
namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public abstract class Curve
    {
        public abstract XYZ GetEndPoint(int index);
    }

    public class Line : Curve
    {
        private readonly XYZ _inicio, _fim;

        private Line(XYZ inicio, XYZ fim) { _inicio = inicio; _fim = fim; }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2) => new(endpoint1, endpoint2);

        public override XYZ GetEndPoint(int index) => index == 0 ? _inicio : _fim;
    }
}
