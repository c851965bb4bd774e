// Stand-in for the larger program's map rectangle (TeltaTro.Geometry), which is not part of this
// library: only its two corners, as GetAttributionText and SetAttributionText take it.
namespace TeltaTro.Geometry
{
    /// <summary>
    /// A map rectangle given by its two corners.
    /// </summary>
    internal struct DRect
    {
        public double x1;
        public double y1;
        public double x2;
        public double y2;

        public DRect(double x1, double y1, double x2, double y2)
        {
            this.x1 = x1;
            this.y1 = y1;
            this.x2 = x2;
            this.y2 = y2;
        }
    }
}
