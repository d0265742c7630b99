// Stand-in for Inventor running the add-in: loads it from its manifest into an application with an active part document, presses its buttons and shows the document.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Inventor;

namespace InventorHost
{
    /// <summary>
    /// Drives an add-in by text instead of by the Inventor user interface. It builds an application
    /// that has an active part document and a part ribbon with the add-ins tab. It then loads the
    /// add-in class named by the manifest's ClassId, activates it, and presses one button for each
    /// line of standard input. An exception from a button is printed and the loop goes on, and the
    /// document's contents are printed after every press. When input ends the add-in is
    /// deactivated, and a failure there gives exit code 1.
    /// </summary>
    public static class Program
    {
        /// <summary>The words read from standard input and the internal names of the buttons they press.</summary>
        public static readonly Dictionary<string, string> Buttons = new Dictionary<string, string>
        {
            ["open"] = "privelor_open_channel",
            ["done"] = "privelor_transmission_done",
            ["close"] = "privelor_close_channel",
            ["clear"] = "privelor_clear_transient_graphics",
            ["config"] = "privelor_config_plugin",
        };

        /// <summary>An application with an active part document and the ribbon that holds the add-ins tab.</summary>
        public static Inventor.Application CreateApplication()
        {
            Inventor.Application app = new Inventor.Application(new PartDocument());
            Ribbon partRibbon = new Ribbon("Part");
            partRibbon.RibbonTabs.Add(new RibbonTab("id_AddInsTab"));
            app.UserInterfaceManager.Ribbons.Add(partRibbon);
            return app;
        }

        /// <summary>
        /// Creates the class whose GUID is the manifest's ClassId, from the manifest's assembly, and
        /// activates it for the first time.
        /// </summary>
        public static ApplicationAddInServer LoadAddIn(Inventor.Application app, string manifestPath)
        {
            XElement manifest = XElement.Load(manifestPath);
            Guid classId = Guid.Parse(manifest.Element("ClassId").Value);
            Assembly assembly = Assembly.LoadFrom(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(manifestPath), manifest.Element("Assembly").Value));
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Types built on WPF do not load under Mono; the others do.
                types = e.Types.Where(t => t != null).ToArray();
            }
            ApplicationAddInServer addIn = (ApplicationAddInServer)Activator.CreateInstance(types.Single(t => t.GUID == classId));
            addIn.Activate(new ApplicationAddInSite(app), true);
            return addIn;
        }

        /// <summary>What the document holds: sketches and their entities, features, client graphics.</summary>
        public static string Describe(PartDocument doc)
        {
            StringBuilder text = new StringBuilder();
            PartComponentDefinition def = doc.ComponentDefinition;
            foreach (Sketch3D sketch in def.Sketches3D)
            {
                text.AppendLine($"3D sketch \"{sketch.Name}\": {sketch.SketchLines3D.Count} lines, {sketch.SketchCircles3D.Count} circles, {sketch.SketchArcs3D.Count} arcs, {sketch.SketchPoints3D.Count} points, {sketch.GeometricConstraints3D.Count} grounded");
                sketch.SketchLines3D.ForEach(l => text.AppendLine($"  line {l.StartPoint} - {l.EndPoint}"));
                sketch.SketchCircles3D.ForEach(c => text.AppendLine($"  circle through {string.Join(", ", c.Points.Select(p => p.ToString()))}"));
                sketch.SketchArcs3D.ForEach(a => text.AppendLine($"  arc {a.StartPoint}, {a.MidPoint}, {a.EndPoint}"));
            }
            foreach (PlanarSketch sketch in def.Sketches)
            {
                text.AppendLine($"planar sketch {def.Sketches.IndexOf(sketch) + 1} at {sketch.Plane.Origin}: {sketch.SketchLines.Count} lines, {sketch.SketchCircles.Count} circles, {sketch.SketchArcs.Count} arcs, {sketch.GeometricConstraints.Count} grounded");
                sketch.SketchCircles.ForEach(c => text.AppendLine(FormattableString.Invariant($"  circle at {c.CenterSketchPoint.Geometry}, radius {c.Radius:0.###}")));
                sketch.SketchArcs.ForEach(a => text.AppendLine($"  arc around {a.CenterSketchPoint.Geometry} from {a.StartSketchPoint.Geometry} to {a.EndSketchPoint.Geometry}"));
            }
            Func<Profile, string> profile = p => $"planar sketch {def.Sketches.IndexOf(p.Sketch) + 1}";
            foreach (NonParametricBaseFeatureDefinition feature in def.Features.NonParametricBaseFeatures)
            {
                SurfaceBodyDefinition body = (SurfaceBodyDefinition)((SurfaceBody)feature.BRepEntities[0]).Inputs[0];
                int faces = body.LumpDefinitions.Sum(l => l.FaceShellDefinitions.Sum(s => s.FaceDefinitions.Count));
                text.AppendLine($"base feature: {faces} faces, {body.VertexDefinitions.Count} vertices, {body.EdgeDefinitions.Count} edges");
            }
            def.Features.ExtrudeFeatures.ForEach(e => text.AppendLine(FormattableString.Invariant($"extrude feature: {profile(e.Profile)}, {e.Distance:0.###} {e.Direction}")));
            def.Features.RevolveFeatures.ForEach(r => text.AppendLine($"revolve feature (full turn): {profile(r.Profile)}"));
            def.Features.SweepFeatures.ForEach(s => text.AppendLine($"sweep feature: {profile(s.Profile)} along a {s.Path.Curve.GetType().Name}"));
            foreach (ClientGraphics graphics in def.ClientGraphicsCollection)
            {
                text.AppendLine($"client graphics \"{graphics.Name}\": {graphics.Count} nodes");
                foreach (GraphicsNode node in graphics)
                {
                    foreach (object primitive in node)
                    {
                        string what = primitive is PointGraphics points ? $"{points.CoordinateSet.Coordinates.Length / 3} points"
                            : primitive is TriangleGraphics triangles ? $"{triangles.CoordinateSet.Coordinates.Length / 3} vertices, {triangles.CoordinateIndexSet.Indices.Length / 3} triangles"
                            : $"{((SurfaceBody)primitive).Shape} body";
                        text.AppendLine($"  node {node.Id}: {what}{(node.Appearance == null ? "" : ", appearance " + node.Appearance.Name)}");
                    }
                }
            }
            return text.Length == 0 ? "(document empty)" + System.Environment.NewLine : text.ToString();
        }

        /// <summary>Each line of standard input presses one button: open, done, close, clear or config.</summary>
        public static int Main()
        {
            Inventor.Application app = CreateApplication();
            ApplicationAddInServer addIn = LoadAddIn(app, System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CyreNix.addin"));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string internalName;
                if (!Buttons.TryGetValue(line.Trim(), out internalName))
                {
                    Console.WriteLine("unknown button \"" + line + "\"; buttons: " + string.Join(" ", Buttons.Keys));
                    continue;
                }
                Console.WriteLine("> " + line.Trim());
                try
                {
                    app.CommandManager.ControlDefinitions[internalName].Execute();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.GetType().Name + ": " + e.Message);
                }
                Console.Write(Describe((PartDocument)app.ActiveDocument));
            }
            try
            {
                addIn.Deactivate();
            }
            catch (Exception e)
            {
                Console.WriteLine("Deactivate: " + e.GetType().Name + ": " + e.Message);
                return 1;
            }
            return 0;
        }
    }
}
