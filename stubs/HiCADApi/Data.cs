// Stand-in for the HiCAD API's ISD.CAD.Data: scenes and their nodes (parts, composite edges).
using System.Collections.Generic;
using ISD.CAD.Base;
using ISD.CAD.Creators;
using ISD.CAD.Modifiers;
using ISD.Math;

namespace ISD.CAD.Data
{
    public class Scene
    {
        public Scene(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public List<Node> Nodes { get; } = new List<Node>();

        public Node MainAssembly { get; set; }

        public CoordinateSystem ActiveCoorSys { get; set; } = new CoordinateSystem();

        /// <summary>
        /// The stand-in keeps no selection: nothing the plug-ins call selects a node.
        /// </summary>
        public void ClearSelection()
        {
        }
    }

    public class CoordinateSystem
    {
    }

    public class View
    {
    }

    public class Node
    {
        public string Name { get; set; }

        public AttributeSet AttributeSet { get; } = new AttributeSet();

        /// <summary>
        /// The modifiers (transformations, named points) applied to the node, in order.
        /// </summary>
        public List<Modifier> Modifiers { get; } = new List<Modifier>();

        public Node Parent { get; private set; }

        public bool FeatureOn { get; private set; }

        public void Apply(Modifier modifier)
        {
            Modifiers.Add(modifier);
        }

        public void DisplaceTo(Node assembly)
        {
            Parent = assembly;
        }

        public void SwitchOnFeature()
        {
            FeatureOn = true;
        }
    }

    public class Part : Node
    {
        public Part(Creator creator)
        {
            Creator = creator;
        }

        public Creator Creator { get; }

        public NodeProperties Properties { get; } = new NodeProperties();
    }

    public class CompositeEdge : Node
    {
        public CompositeEdge(Path3D path)
        {
            Path = path;
        }

        public Path3D Path { get; }
    }

    public class NodeProperties
    {
        public Dictionary<View, bool> Visible { get; } = new Dictionary<View, bool>();

        public void SetVisible(bool visible, View view)
        {
            Visible[view] = visible;
        }
    }

    public class AttributeSet
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>
        /// A name that was never set gives default(T): the plug-ins look the name up on every
        /// node of the scene.
        /// </summary>
        public T GetValue<T>(string name)
        {
            return _values.TryGetValue(name, out object value) ? (T)value : default(T);
        }

        public void SetValue(string name, object value)
        {
            _values[name] = value;
        }
    }

    public class AbsolutePoint
    {
        public AbsolutePoint(Point3D point)
        {
            Point = point;
        }

        public Point3D Point { get; }
    }
}
