namespace Sysatro.Edsim.MatLib
{
    /// <summary>
    /// The straight line y = A + B·x through two points
    /// </summary>
    public class LinearEquation
    {
        public double A;
        public double B;

        public LinearEquation CalcParms(double x1, double y1, double x2, double y2)
        {
            B = (y2 - y1) / (x2 - x1);
            A = y1 - B * x1;
            return this;
        }

        public double Y(double x) { return A + B * x; }

        public double X(double y) { return (y - A) / B; }
    }
}
