/*
 * Geometry helpers for Revit: metre-to-foot scaling, closest points between two lines, an
 * orthonormal basis around a direction, and a circle through three points.
 * Calculate3DCircleFrom3Points finds perpendicular bisectors of two triangle edges. It then uses
 * LineLineMinimalDistance to find where they cross.
 */
using System;
using Autodesk.Revit.DB;

namespace PRIVELOR
{
    class S_Math {
        /// <summary>
        /// Feet per metre, since Revit's internal length unit is the foot; MToFoot(2) gives
        /// 6.5616798.
        /// </summary>
        private static double _m_to_foot = 3.2808399;

        public static double MToFoot(double length_in_m) {
            return _m_to_foot * length_in_m;
        }

        public static XYZ MToFootPoint(XYZ p) {
            return p.Multiply(_m_to_foot);
        }

        /// <summary>
        /// Finds the closest points pa = p1 + mua·(p2−p1) and pb = p3 + mub·(p4−p3) on the two
        /// infinite lines. It returns false, leaving the ref values unchanged, when a segment is
        /// degenerate or the lines are parallel.
        /// </summary>
        public static bool LineLineIntersect(XYZ p1, XYZ p2, XYZ p3, XYZ p4, ref XYZ pa, ref XYZ pb, ref double mua, ref double mub) {
            double EPS = 0.00000001f;
            XYZ p13 = new XYZ(p1.X-p3.X, p1.Y-p3.Y, p1.Z-p3.Z);
            XYZ p43 = new XYZ(p4.X-p3.X, p4.Y-p3.Y, p4.Z-p3.Z);

            if (Math.Abs(p43.X) < EPS && Math.Abs(p43.Y) < EPS && Math.Abs(p43.Z) < EPS)
                return false;

            XYZ p21 = new XYZ(p2.X-p1.X, p2.Y-p1.Y, p2.Z-p1.Z);

            if (Math.Abs(p21.X) < EPS && Math.Abs(p21.Y) < EPS && Math.Abs(p21.Z) < EPS)
                return false;

            double d1343 = p13.X * p43.X + p13.Y * p43.Y + p13.Z * p43.Z;
            double d4321 = p43.X * p21.X + p43.Y * p21.Y + p43.Z * p21.Z;
            double d1321 = p13.X * p21.X + p13.Y * p21.Y + p13.Z * p21.Z;
            double d4343 = p43.X * p43.X + p43.Y * p43.Y + p43.Z * p43.Z;

            // denom is |p21|²·|p43|² − (p21·p43)², which reaches zero when the two directions are
            // parallel.
            double denom = (p21.X * p21.X + p21.Y * p21.Y + p21.Z * p21.Z) * d4343 - d4321 * d4321;

            if (Math.Abs(denom) < EPS)
                return false;

            // Example: p1=(0,0,0), p2=(1,0,0), p3=(0,1,1), p4=(0,2,1) give denom 1, numer 0, so
            // mua=0, mub=−1, pa=(0,0,0), pb=(0,0,1).
            double numer = d1343 * d4321 - d1321 * d4343;

            mua = numer/denom;
            mub = (d1343 + d4321 * mua) / d4343;

            pa = new XYZ(p1.X + mua * p21.X, p1.Y + mua * p21.Y, p1.Z + mua * p21.Z);
            pb = new XYZ(p3.X + mub * p43.X, p3.Y + mub * p43.Y, p3.Z + mub * p43.Z);

            return true;
        }

        /// <summary>
        /// Picks the axis with the smallest absolute component of x as helper. x = (0,0,1) picks
        /// (1,0,0), giving y = (0,1,0) and z = (1,0,0); x × y is then -z.
        /// </summary>
        public static void CreateOrthoBasis(XYZ x_in, out XYZ y_out, out XYZ z_out) {
            XYZ x = x_in.Normalize();
            XYZ up = new XYZ(1, 0, 0);

            // Using the axis where x is smallest keeps the helper far from parallel to x, so the
            // cross product below does not shrink toward zero.
            if (Math.Abs(x[1]) < Math.Abs(x[0])) {
                if (Math.Abs(x[2]) < Math.Abs(x[1]))
                    up = new XYZ(0, 0, 1);
                else
                    up = new XYZ(0, 1, 0);
            } else if (Math.Abs(x[2]) < Math.Abs(x[0])) {
                 up = new XYZ(0, 0, 1);
            }

            y_out = x.CrossProduct(up).Normalize();
            z_out = y_out.CrossProduct(x).Normalize();
        }

        /// <summary>
        /// Returns false for coincident points (edges under 0.0001), all-collinear edges (|cos|
        /// over 0.99) or bisectors that do not meet. Example: (1,0,0), (0,1,0), (−1,0,0) pick edges
        /// 0 and 1, normal (0,0,1), s=(0.5,0.5,0) and d0 toward the origin, giving center (0,0,0)
        /// and radius 1.
        /// </summary>
        public static bool Calculate3DCircleFrom3Points(
            XYZ p0, XYZ p1, XYZ p2, ref XYZ center, ref double radius, ref XYZ normal) {

            XYZ e0 = p1 - p0;
            XYZ e1 = p2 - p1;
            XYZ e2 = p0 - p2;

            if (e0.GetLength() < 0.0001 || e1.GetLength() < 0.0001 || e2.GetLength() < 0.0001)
                return false;

            XYZ u0 = e0.Normalize();
            XYZ u1 = e1.Normalize();
            XYZ u2 = e2.Normalize();

            double closs01 = Math.Abs(u0.DotProduct(u1));
            double closs12 = Math.Abs(u1.DotProduct(u2));
            double closs20 = Math.Abs(u2.DotProduct(u0));

            if (closs01 > 0.99 && closs12 > 0.99 && closs20 > 0.99) {
                // collinear...
                return false;
            }

            XYZ d0;
            XYZ d1;
            XYZ s;
            XYZ t;
            // Picks the pair of edges closest to perpendicular, so their bisectors cross at a wide
            // angle and the intersection is well conditioned.
            if (closs01 < closs12) {
                if (closs01 < closs20) {
                    // 0 and 1 are most orthogonal
                    normal = u0.CrossProduct(u1);
                    s = p0 + 0.5 * e0;
                    t = p1 + 0.5 * e1;
                    // normal × u0 lies in the triangle's plane and is perpendicular to edge 0, so
                    // s + k·d0 is that edge's perpendicular bisector.
                    d0 = normal.CrossProduct(u0);
                    d1 = normal.CrossProduct(u1);
                } else {
                    // 0 and 2 are most orthogonal
                    normal = u0.CrossProduct(u2);
                    s = p2 + 0.5 * e2;
                    t = p0 + 0.5 * e0;
                    d0 = normal.CrossProduct(u2);
                    d1 = normal.CrossProduct(u0);
                }
            } else {
                if (closs12 < closs20) {
                    // 1 and 2 are most orthogonal
                    normal = u1.CrossProduct(u2);
                    s = p1 + 0.5 * e1;
                    t = p2 + 0.5 * e2;
                    d0 = normal.CrossProduct(u1);
                    d1 = normal.CrossProduct(u2);
                } else {
                    // 0 and 2 are most orthogonal
                    normal = u0.CrossProduct(u2);
                    s = p2 + 0.5 * e2;
                    t = p0 + 0.5 * e0;
                    d0 = normal.CrossProduct(u2);
                    d1 = normal.CrossProduct(u0);
                }
            }

            // Unit bisector directions keep the parallel test below from taking a narrow angle for
            // parallel lines: |d| is the sine of the angle between the edges.
            d0 = d0.Normalize();
            d1 = d1.Normalize();

            double rlen0 = 0;
            double rlen1 = 0;
            // The returned value is a squared distance, so the bisectors must pass within 0.01 of
            // each other.
            if (LineLineMinimalDistance(s, d0, t, d1, ref rlen0, ref rlen1) > 0.0001) {
                // almost parallel
                return false;
            }

            // The bisectors meet at the circumcenter, which is equally far from all three points,
            // so the distance to p0 is the radius.
            center = s + rlen0 * d0;
            radius = (center - p0).GetLength();

            normal = normal.Normalize();
            return true;
        }

        /// <summary>
        /// Minimises |p0 + s·d0 − (p1 + t·d1)|² by solving the two normal equations with Cramer's
        /// rule, writes s and t, and returns that squared distance.
        /// </summary>
        public static double LineLineMinimalDistance(
            XYZ p0, XYZ d0, XYZ p1, XYZ d1, ref double s, ref double t) {
            XYZ p0p1 = p0 - p1;
            double a = d0.DotProduct(d0);
            double b = d0.DotProduct(d1);
            double c = d1.DotProduct(d1);
            double d = d0.DotProduct(p0p1);
            double e = d1.DotProduct(p0p1);
            double f = p0p1.DotProduct(p0p1);
            double D = a * c - b * b;
            double invdet = 1.0 / D;

            // For parallel directions s is not written. t is the foot of p0 on the second line,
            // and f − e·t is p0's squared distance to it.
            if (D < 0.0001) {
                // parallel lines
                if (b > c)
                    t = d / b;
                else
                    t = e / c;
                return -e * t + f;
            }

            s = (b * e - c * d) * invdet;
            t = (a * e - b * d) * invdet;
            return s * (a * s - b * t + 2.0 * d) + t * (- b * s + c * t - 2.0 * e) + f;
        }
    }
}
