using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

using System;

namespace PRIVELOR
{
  /////////////////////////////////////////////////////////////////////////////
  /// class S_Math
  class S_Math
  {
    // convenience methods for unit conversion:
    // simple method overloads standing in for a general unit handling strategy

    private static double _m_to_foot = 3.2808399;

    /// <summary>
    /// Feet per metre, so 2 m gives 6.5616798 ft.
    /// </summary>
    public static double MToFoot( double length_in_m )
    {
      return _m_to_foot * length_in_m;
    }

    /// <summary>
    /// Scales all three coordinates, so a point given in metres becomes the same point in feet.
    /// </summary>
    public static XYZ MToFootPoint( XYZ p )
    {
      return p.Multiply( _m_to_foot );
    }


    /// <summary>
    /// LineLineIntersect:
    /// Calculate the line segment PaPb that is the shortest route between
    /// two lines P1P2 and P3P4, and the values of mua and mub where
    ///   Pa = P1 + mua (P2 - P1)
    ///   Pb = P3 + mub (P4 - P3)
    /// Return false if no solution exists.
    /// </summary>
    public static bool LineLineIntersect(
      XYZ p1,
      XYZ p2,
      XYZ p3,
      XYZ p4,
      ref XYZ pa,
      ref XYZ pb,
      ref double mua,
      ref double mub )
    {
      // One tolerance guards both zero-length segments and parallel lines. On any false return the
      // ref outputs keep their incoming values.
      double eps = 1.0e-8f;

      XYZ p13, p43, p21;
      double d1343, d4321, d1321, d4343, d2121, denom, numer;

      p13 = p1 - p3;
      p43 = p4 - p3;
      // A zero-length P3P4 would make d4343 zero, and mub below divides by it.
      if ( Math.Abs( p43.X ) < eps && Math.Abs( p43.Y ) < eps && Math.Abs( p43.Z ) < eps )
      {
        return false;
      }
      p21 = p2 - p1;

      if ( Math.Abs( p21.X ) < eps && Math.Abs( p21.Y ) < eps && Math.Abs( p21.Z ) < eps )
      {
        return false;
      }


      d1343 = p13.X * p43.X + p13.Y * p43.Y + p13.Z * p43.Z;
      d4321 = p43.X * p21.X + p43.Y * p21.Y + p43.Z * p21.Z;
      d1321 = p13.X * p21.X + p13.Y * p21.Y + p13.Z * p21.Z;
      d4343 = p43.X * p43.X + p43.Y * p43.Y + p43.Z * p43.Z;
      d2121 = p21.X * p21.X + p21.Y * p21.Y + p21.Z * p21.Z;

      // Zero when the two lines are parallel, because then no single shortest segment exists.
      denom = d2121 * d4343 - d4321 * d4321;
      if ( Math.Abs( denom ) < eps )
      {
        return false;
      }

      numer = d1343 * d4321 - d1321 * d4343;

      // mua and mub are not clamped to 0..1, so Pa and Pb may lie beyond the given points.
      // Example: P1=(0,0,0), P2=(1,0,0), P3=(0,1,1), P4=(0,2,1) give mua=0, mub=-1, Pa=(0,0,0),
      // Pb=(0,0,1).
      mua = numer / denom;
      mub = ( d1343 + d4321 * mua ) / d4343;

      pa = new XYZ( p1.X + mua * p21.X, p1.Y + mua * p21.Y, p1.Z + mua * p21.Z );

      pb = new XYZ( p3.X + mub * p43.X, p3.Y + mub * p43.Y, p3.Z + mub * p43.Z );
      return true;
    }
    /// <summary>
    /// Constructing an orthogonal basis given one vector:
    /// the normalized x_in is crossed with the coordinate axis
    /// along which it has the smallest component.
    /// If x_in is the zero vector, it is not a good choice.
    /// </summary>
    /// <param name="x_in"></param>
    /// <param name="y_out"></param>
    /// <param name="z_out"></param>
    public static void CreateOrthoBasis( XYZ x_in, out XYZ y_out, out XYZ z_out )
    {
      XYZ x_in_n = x_in.Normalize();

      double ax = Math.Abs( x_in_n[0] );
      double ay = Math.Abs( x_in_n[1] );
      double az = Math.Abs( x_in_n[2] );

      // Crossing with the axis of smallest component keeps the cross product well away from zero
      // length. On ties the later axis wins.
      XYZ y_arb = new XYZ( 1, 0, 0 );

      if ( ay < ax )
      {
        if ( az < ay )
        {
          y_arb = new XYZ( 0, 0, 1 );
        }
        else
        {
          y_arb = new XYZ( 0, 1, 0 );
        }
      }
      else if ( az < ax )
      {
        y_arb = new XYZ( 0, 0, 1 );
      }

      // Example: x_in=(1,0,0) picks (0,1,0), giving y_out=(0,0,1) and z_out=(0,1,0).
      y_out = x_in_n.CrossProduct( y_arb ).Normalize();
      // y_out and x_in_n are perpendicular unit vectors, so this Normalize only absorbs rounding.
      z_out = y_out.CrossProduct( x_in_n ).Normalize();

    }
    /// <summary>
    /// Calculate3DCircleFrom3Points:
    /// Calculates center, radius and normal of the circle through three points.
    /// Return false if the points coincide, are colinear or no solution exists.
    /// </summary>
    public static bool Calculate3DCircleFrom3Points(
      XYZ p0,
      XYZ p1,
      XYZ p2,
      ref XYZ center,
      ref double radius,
      ref XYZ normal )
    {

      XYZ s1 = p1 - p0;
      XYZ s2 = p2 - p1;
      XYZ s3 = p0 - p2;
      // Rejects coincident points, meaning any side shorter than 0.0001.
      if ( s1.GetLength() < 0.0001 || s2.GetLength() < 0.0001 || s3.GetLength() < 0.0001 ) { return false; }
      XYZ n1 = s1.Normalize();
      XYZ n2 = s2.Normalize();
      XYZ n3 = s3.Normalize();


      XYZ mid0;
      XYZ mid1;

      // Absolute cosines between side directions, where 1 means the sides are parallel.
      double e1 = Math.Abs( n1.DotProduct( n2 ) );
      double e2 = Math.Abs( n2.DotProduct( n3 ) );
      double e3 = Math.Abs( n3.DotProduct( n1 ) );

      // check for colinearity
      if ( e1 > 0.99 && e2 > 0.99 && e3 > 0.99 ) { return false; }

      // Each t is the normal crossed with a side direction, so mid + k*t is that side's
      // perpendicular bisector within the circle's plane. Two bisectors meet at the centre.
      XYZ t1;
      XYZ t2;
      // determine less colinear vector pair for calculating center point
      if ( e1 < e2 )
      {
        if ( e1 < e3 )
        {
          normal = n1.CrossProduct( n2 );
          mid0 = p0 + 0.5 * s1;
          mid1 = p1 + 0.5 * s2;
          t1 = normal.CrossProduct( n1 );
          t2 = normal.CrossProduct( n2 );
        }
        else
        {
          //e1>e3 and e1<e2
          normal = n1.CrossProduct( n3 );
          mid0 = p2 + 0.5 * s3;
          mid1 = p0 + 0.5 * s1;
          t1 = normal.CrossProduct( n3 );
          t2 = normal.CrossProduct( n1 );
        }

      }
      else if ( e2 < e3 )
      {
        //e2<e1 and e2<e3
        normal = n2.CrossProduct( n3 );
        mid0 = p1 + 0.5 * s2;
        mid1 = p2 + 0.5 * s3;
        t1 = normal.CrossProduct( n2 );
        t2 = normal.CrossProduct( n3 );
      }
      else
      {
        //e3<e2 and e3<e1
        normal = n1.CrossProduct( n3 );
        mid0 = p2 + 0.5 * s3;
        mid1 = p0 + 0.5 * s1;
        t1 = normal.CrossProduct( n3 );
        t2 = normal.CrossProduct( n1 );
      }

      // Unit bisector directions keep the parallel test below from taking a narrow angle for
      // parallel lines: |t| is the sine of the angle between the sides.
      t1 = t1.Normalize();
      t2 = t2.Normalize();

      double u = 0.0;
      double v = 0.0;

      // The result is a squared distance, so the 0.0001 test below allows a gap of about 0.01
      // between the bisectors.
      double minimal_distance = LineLineMinimalDistance( mid0,
                                                         t1,
                                                         mid1,
                                                         t2,
                                                         ref u,
                                                         ref v
                                                         );

      // A false return here leaves normal set to the unnormalized cross product, while center and
      // radius keep their values.
      if ( minimal_distance > 0.0001 ) { return false; }

      // Example: p0=(1,0,0), p1=(0,1,0), p2=(-1,0,0) pick n1 and n2, giving center (0,0,0), radius
      // 1 and normal (0,0,1).
      center = mid0 + u * t1;
      radius = ( center - p0 ).GetLength();
      normal = normal.Normalize();

      return true;
    }

    /// <summary>
    /// LineLineMinimalDistance
    /// http://www.seas.wustl.edu/academics/library_docs/reports/wucis-98-9.pdf
    /// </summary>
    public static double LineLineMinimalDistance(
      XYZ p0, //a
      XYZ d0, //A
      XYZ p1, //c
      XYZ d1, //B
      ref double s, //source... A
      ref double t ) //target... B
    {
      // Returns the squared distance |w + s*d0 - t*d1|² between p0 + s*d0 and p1 + t*d1.
      XYZ w = p0 - p1;

      double a = d0.DotProduct( d0 );
      double b = d0.DotProduct( d1 );
      double c = d1.DotProduct( d1 );
      double d = d0.DotProduct( w );
      double e = d1.DotProduct( w );
      double f = w.DotProduct( w );

      double ac_bb = a * c - b * b;

      // a*c - b*b is zero for parallel directions. The threshold is absolute, so it depends on the
      // lengths of d0 and d1.
      if ( ac_bb < 0.0001 )
      {
        // This branch takes s as zero without writing it. t is the foot of p0 on the second line,
        // and for exactly parallel directions both divisors give the same t.
        if ( b > c )
        {
          t = d / b;
        }
        else
        {
          t = e / c;
        }
        return (
                   -e * t
                   + f
               );
      }
      double inv_denom = 1.0 / ( a * c - b * b );
      s = ( b * e - c * d ) * inv_denom;
      t = ( a * e - b * d ) * inv_denom;
      return (
                 s * ( a * s - b * t + 2.0 * d )
                 + t * ( -b * s + c * t - 2.0 * e )
                 + f
             );
    } // LineLineMinimalDistance


  } // class S_Math


} // namespace PRIVELOR
