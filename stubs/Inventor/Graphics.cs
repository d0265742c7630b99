// Stand-in for Inventor's client graphics and graphics data sets, as the add-in calls them.
using System.Collections.Generic;

namespace Inventor
{
    public class ClientGraphicsCollection : NamedList<ClientGraphics>
    {
        public ClientGraphicsCollection() : base(c => c.Name) { }
        public ClientGraphics Add(string name)
        {
            ClientGraphics graphics = new ClientGraphics(this, name);
            Add(graphics);
            return graphics;
        }
    }

    public class ClientGraphics : List<GraphicsNode>
    {
        private readonly ClientGraphicsCollection m_collection;
        public ClientGraphics(ClientGraphicsCollection collection, string name) { m_collection = collection; Name = name; }
        public string Name { get; }
        public GraphicsNode AddNode(int id)
        {
            GraphicsNode node = new GraphicsNode(id);
            Add(node);
            return node;
        }
        public void Delete() => m_collection.Remove(this);
    }

    /// <summary>A node keeps its graphics: point graphics, triangle graphics and surface bodies.</summary>
    public class GraphicsNode : List<object>
    {
        public GraphicsNode(int id) { Id = id; }
        public int Id { get; }
        public Asset Appearance { get; set; }
        public PointGraphics AddPointGraphics()
        {
            PointGraphics graphics = new PointGraphics();
            Add(graphics);
            return graphics;
        }
        public TriangleGraphics AddTriangleGraphics()
        {
            TriangleGraphics graphics = new TriangleGraphics();
            Add(graphics);
            return graphics;
        }
        public void AddSurfaceGraphics(SurfaceBody body) => Add(body);
    }

    public enum PointRenderStyleEnum { kCrossHairs }

    public class PointGraphics
    {
        public GraphicsCoordinateSet CoordinateSet { get; set; }
        public PointRenderStyleEnum PointRenderStyle { get; set; }
        public bool BurnThrough { get; set; }
    }

    public class TriangleGraphics
    {
        public GraphicsCoordinateSet CoordinateSet { get; set; }
        public GraphicsIndexSet CoordinateIndexSet { get; set; }
    }

    public class GraphicsDataSetsCollection : NamedList<GraphicsDataSets>
    {
        public GraphicsDataSetsCollection() : base(d => d.Name) { }
        public GraphicsDataSets Add(string name)
        {
            GraphicsDataSets dataSets = new GraphicsDataSets(name);
            Add(dataSets);
            return dataSets;
        }
    }

    /// <summary>Keeps the coordinate and index sets made from it.</summary>
    public class GraphicsDataSets : List<object>
    {
        public GraphicsDataSets(string name) { Name = name; }
        public string Name { get; }
        public GraphicsCoordinateSet CreateCoordinateSet(int id)
        {
            GraphicsCoordinateSet set = new GraphicsCoordinateSet(id);
            Add(set);
            return set;
        }
        public GraphicsIndexSet CreateIndexSet(int id)
        {
            GraphicsIndexSet set = new GraphicsIndexSet(id);
            Add(set);
            return set;
        }
    }

    public class GraphicsCoordinateSet
    {
        public GraphicsCoordinateSet(int id) { Id = id; }
        public int Id { get; }
        public double[] Coordinates { get; private set; }
        /// <summary>
        /// This stub keeps the caller's array itself, so later writes to that array change the set;
        /// Inventor copies the values in.
        /// </summary>
        public void PutCoordinates(ref double[] coordinates) => Coordinates = coordinates;
    }

    public class GraphicsIndexSet
    {
        public GraphicsIndexSet(int id) { Id = id; }
        public int Id { get; }
        public int[] Indices { get; private set; }
        /// <summary>
        /// This stub keeps the caller's array itself, so later writes to that array change the set;
        /// Inventor copies the values in.
        /// </summary>
        public void PutIndices(ref int[] indices) => Indices = indices;
    }
}
