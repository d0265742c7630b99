/*
 * Checks that the 2018 and 2019 HiCAD bridge plug-ins turn COM interface calls into scene nodes. A
 * shared helper attaches the plug-in's private static Exec to the COM object's static
 * ExecFunctionEvent. It then sends points, a line, a box, a translation body and a redraw,
 * detaches the handler, and reads the nodes back from a newly created scene. Each fact pairs one
 * plug-in type with one interface version.
 */
using System;
using System.Linq;
using System.Reflection;
using COMPlugin;
using COMPluginInterface;
using ISD.CAD.Base;
using ISD.CAD.Creators;
using ISD.CAD.Data;
using ISD.CAD.Modifiers;
using ISD.Scripting;
using Xunit;

namespace COMPlugin.Tests
{
    /// <summary>
    /// A HiCAD script client calls the COM interface, which hands each call to the plug-in's Exec.
    /// ServerPlugin cannot load under Mono (its WPF signatures), so the test subscribes Exec as
    /// ExecFunction hands the call on once the host is ready.
    /// </summary>
    public class BridgeTests
    {
        static void CallsBecomeSceneNodes(Type bridge, dynamic com)
        {
            EventInfo ev = com.GetType().GetEvent("ExecFunctionEvent");
            // Binds the private static Exec to the event's handler type; this throws if Exec's
            // signature does not fit that type.
            Delegate exec = Delegate.CreateDelegate(ev.EventHandlerType, bridge.GetMethod("Exec", BindingFlags.Static | BindingFlags.NonPublic));
            Scene scene = ScriptBase.BaseContext.NewScene(bridge.Name);
            int redraws = ScriptBase.BaseContext.Redraws;
            // A null target attaches to the static event; the finally below detaches it even when
            // a call throws, so no handler is left for the other test.
            ev.AddEventHandler(null, exec);
            try
            {
                com.createPoint(1.0, 2.0, 3.0);
                com.createPoint(4.0, 5.0, 6.0);
                com.createLine(0.0, 0.0, 0.0, 1.0, 2.0, 3.0);
                com.create3DBox(new[] { 1.0, 2, 3 }, new[] { 0.0, 2, 0 }, new[] { -3.0, 0, 0 }, new[] { 0.0, 0, 4 });
                com.createTranslationBody(3u, new[] { 0.0, 0, 1, 0, 0, 1 }, 2.5, new[] { 1.0, 1, 1 }, new[] { 0.0, 1, 0 }, new[] { 0.0, 0, 1 }, new[] { 1.0, 0, 0 });
                com.redraw_scene();
            }
            finally { ev.RemoveEventHandler(null, exec); }

            Node points = scene.Nodes.Single(n => n.Name == "isolated points");
            Assert.Equal(new[] { 1.0, 2, 3, 4, 5, 6 }, points.Modifiers.Cast<AddNamedPoint>().SelectMany(m => new[] { m.Point.Point.X, m.Point.Point.Y, m.Point.Point.Z }));

            var line = (LineSegment3D)((CompositeEdge)scene.Nodes.Single(n => n.Name == "line")).Path.Segments.Single();
            Assert.Equal(new[] { 0.0, 0, 0, 1, 2, 3 }, new[] { line.Start.X, line.Start.Y, line.Start.Z, line.End.X, line.End.Y, line.End.Z });

            var box = (Part)scene.Nodes.Single(n => n.Name == "box");
            var block = (BlockCreator)box.Creator;
            Assert.Equal(new[] { 2.0, 3, 4 }, new[] { block.X.Value, block.Y.Value, block.Z.Value });
            // Worked from the inputs: the sizes 2, 3 and 4 are the lengths of the axis vectors
            // (0,2,0), (-3,0,0) and (0,0,4). Read four values per row, the matrix holds their unit
            // vectors (0,1,0), (-1,0,0) and (0,0,1) as its first three columns and the first
            // vector (1,2,3) as its translation column.
            Assert.Equal(new[] { 0.0, -1, 0, 1, 1, 0, 0, 2, 0, 0, 1, 3, 0, 0, 0, 1 }, ((Transformation)box.Modifiers.Single()).Matrix.Values);

            var body = (Part)scene.Nodes.Single(n => n is Part p && p.Creator is TranslationPartCreator);
            var creator = (TranslationPartCreator)body.Creator;
            // The three x,y pairs (0,0), (1,0) and (0,1) become a closed path of three segments,
            // the last one returning to the first point.
            Assert.Equal(new[] { 0.0, 0, 1, 0, 1, 0, 0, 1, 0, 1, 0, 0 }, creator.Path.Segments.SelectMany(s => new[] { s[0].X, s[0].Y, s[1].X, s[1].Y }));
            Assert.Equal(new[] { 0.0, 2.5 }, new[] { creator.StartHeight, creator.EndHeight });
            // Same layout as the box: the three direction vectors are the columns in the order
            // passed, and (1,1,1) is the translation.
            Assert.Equal(new[] { 0.0, 0, 1, 1, 1, 0, 0, 1, 0, 1, 0, 1, 0, 0, 0, 1 }, ((Transformation)body.Modifiers.Single()).Matrix.Values);

            Assert.Equal(4, scene.Nodes.Count);
            Assert.Equal(redraws + 1, ScriptBase.BaseContext.Redraws);
        }

        [Fact]
        public void Plugin2018_TurnsInterface2016CallsIntoHiCADObjects()
        {
            CallsBecomeSceneNodes(typeof(TalverioInterface2018), new TalverioInterface2016());
        }

        [Fact]
        public void Plugin2019_TurnsInterface2020CallsIntoHiCADObjects()
        {
            CallsBecomeSceneNodes(typeof(TalverioInterface2019), new TalverioInterface2020());
        }
    }
}
