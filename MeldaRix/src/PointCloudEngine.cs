using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.PointClouds;

namespace PRIVELOR
{
  /// <summary>
  /// Point cloud access holding the given points in a single cell.
  /// </summary>
  class PointCloud : PointCloudAccessBase, IPointCloudAccess
  {
    public PointCloud( List<XYZ> points )
    {
      AddCell( points );

    }
    #region IPointCloudAccess members

    public IPointSetIterator CreatePointSetIterator( PointCloudFilter rFilter, ElementId viewId )
    {
      return new PointCloudAccessBaseIterator( this, rFilter );
    }

    public IPointSetIterator CreatePointSetIterator( PointCloudFilter rFilter, double density, ElementId viewId )
    {
      return null;
    }

    public void Free()
    {
    }

    public PointCloudColorEncoding GetColorEncoding()
    {
      // Tells Revit how to read the colour value stored with each point.
      return PointCloudColorEncoding.ABGR;
    }

    public Outline GetExtent()
    {

      return GetOutline();
    }

    public string GetName()
    {
      return "Talverio PointCloud";
    }

    public XYZ GetOffset()
    {

      // With a zero offset, Revit places the points at their stored coordinates.
      return XYZ.Zero;
    }

    /// <summary>
    /// Revit multiplies point coordinates by this factor to get feet.
    /// </summary>
    public double GetUnitsToFeetConversionFactor()
    {
      return GetScale();
    }

    /// <summary>
    /// Revit reads the points directly through this method instead of a specific iterator
    /// https://forums.autodesk.com/t5/revit-api-forum/pointcloud-conference-what-iterator/td-p/4526301
    /// "They then ask for points from that iterator, without specifying a particular index into the cell's array -
    /// i.e. the iterator must internally keep track of its current position within the cell.
    /// Thus, there can be no thread-safe mechanism for giving out the points of a given cell more than once at a time."
    /// </summary>
    public int ReadPoints( PointCloudFilter rFilter, ElementId viewId, IntPtr buffer, int nBufferSize )
    {
      // Revit expects the number of points written into buffer, at most nBufferSize.
      return ReadSomePoints( rFilter, buffer, nBufferSize, 0 );
    }

    #endregion
  }//Cloud

  public class PointCloudEngine : IPointCloudEngine
  {
    List<XYZ> m_points;
    public PointCloudEngine()
    {
    }
    public void setPoints( List<XYZ> points )
    {
      // Stores the reference rather than a copy, so later changes to the caller's list reach
      // clouds created afterwards.
      m_points = points;
    }






    #region IPointCloudEngine members

    public IPointCloudAccess CreatePointCloudAccess( string identifier )
    {
      // identifier is ignored, so every access gets the same point list. If setPoints was never
      // called, null is passed on.
      return new PointCloud( m_points );
    }

    /// <summary>
    /// cleaning up, first in the hierarchy of the queue, passing 
    /// responsibility on to lesser objects
    /// </summary>
    public void Free()
    {
    }
    #endregion
  } //PointCloudEngine


}//PRIVELOR
