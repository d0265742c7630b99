/*
 * Each test gets a fresh application, a deleted settings key and a cleared command pipeline. It
 * writes messages with ScanModeler.Program.Send and inspects sketches, features, client graphics,
 * view updates and saved settings. The tests expect test_messageLoop to give the kind of a message
 * still waiting in shared memory, and 0 once the add-in has consumed it.
 */
using System;
using System.Linq;
using CyreNix;
using Inventor;
using Microsoft.Win32;
using shmemwrapper;
using Xunit;
using static shmemwrapper.PROTO_CMD_DATA_NAMES;
using Host = InventorHost.Program;

namespace CyreNix.Tests
{
    // The jobs run through the add-in as the host joins it: loaded from its manifest, buttons
    // pressed, the stand-in document read. The shared memory and the registry are one each, so
    // these tests run one at a time.
    [Collection("shared memory and registry")]
    public class AddInTests : IDisposable
    {
        /// <summary>
        /// The add-in reads its settings from this key on load and writes them on deactivation.
        /// Deleting the key before and after every test means each test starts from the built-in
        /// fallbacks.
        /// </summary>
        const string Key = @"SOFTWARE\www.talverio.com\InventorPlugin";
        /// <summary>
        /// xUnit creates a new class instance for every test, so each test gets its own application
        /// and document.
        /// </summary>
        readonly Inventor.Application app = Host.CreateApplication();
        readonly PartDocument doc;
        readonly SharedMemoryWrapper memory = new SharedMemoryWrapper();

        public AddInTests()
        {
            doc = (PartDocument)app.ActiveDocument;
            Registry.CurrentUser.DeleteSubKeyTree(Key, false);
            memory.enableSharedMemoryAccess();
            // Drops any message an earlier test left waiting, since every test uses the same
            // shared memory.
            memory.clear_command_pipeline();
        }

        public void Dispose()
        {
            Press("close");
            memory.Dispose();
            Registry.CurrentUser.DeleteSubKeyTree(Key, false);
        }

        /// <summary>
        /// Loads the add-in through its CyreNix.addin manifest from the test output directory.
        /// </summary>
        TalverioAddInServer Load() => (TalverioAddInServer)Host.LoadAddIn(app, System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CyreNix.addin"));
        /// <summary>
        /// Host.Buttons maps the short names used here to control definition names; executing the
        /// definition stands in for a click.
        /// </summary>
        void Press(string button) => app.CommandManager.ControlDefinitions[Host.Buttons[button]].Execute();
        void Send(PROTO_CMD_DATA_NAMES kind, params double[] numbers) => ScanModeler.Program.Send(kind, numbers, new uint[0]);
        /// <summary>
        /// The unit square in the z = 0 plane, sent as one quad over corners 0 to 3.
        /// </summary>
        void SendQuad() => ScanModeler.Program.Send(NEW_QUAD_MESH_13, new double[] { 0, 0, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0 }, new uint[] { 0, 1, 2, 3 });
        PartComponentDefinition Def => doc.ComponentDefinition;
        Sketch3D Sketch => Def.Sketches3D["Talverio Sketch"];

        [Fact]
        public void OpenChannelReceivesAndCloseChannelStops()
        {
            Load();
            // The channel is not open yet, so done builds nothing, and the line stays waiting
            // until open and done consume it.
            Send(NEW_LINE_4, 0, 0, 0, 1, 0, 0);
            Press("done");
            Assert.Empty(Def.Sketches3D);
            Press("open");
            Press("done");
            Assert.Single(Sketch.SketchLines3D);
            Press("close");
            // After close the point is neither built nor consumed, so it is still waiting in
            // shared memory.
            Send(NEW_POINT_7, 1, 1, 1);
            Press("done");
            Assert.Empty(Sketch.SketchPoints3D);
            Assert.Equal(NEW_POINT_7, (PROTO_CMD_DATA_NAMES)memory.test_messageLoop());
        }

        [Fact]
        public void TransmissionDoneBuildsEachKindThroughItsFactory()
        {
            Load();
            Press("open");
            // Sends one message, presses done and checks that the message was consumed before the
            // next send.
            Action<Action> done = send => { send(); Press("done"); Assert.Equal(0, memory.test_messageLoop()); };
            // Sketch factory, in centimetres, grounded when locked.
            done(() => Send(NEW_LINE_4, 0, 0, 0, 1, 2, 3));
            // Each coordinate is multiplied by 100: the end point (1, 2, 3) becomes (100, 200,
            // 300).
            Assert.Equal("(100, 200, 300)", Sketch.SketchLines3D[0].EndPoint.ToString());
            done(() => Send(NEW_PLINE_5, 0, 0, 0, 1, 0, 0, 1, 1, 0, 1, 1, 1));
            Assert.Equal(4, Sketch.SketchLines3D.Count);
            Assert.Same(Sketch.SketchLines3D[2].EndSketchPoint, Sketch.SketchLines3D[3].StartSketchPoint);
            done(() => Send(NEW_CIRCLE_6, 0, 0, 0, 1, 0, 0, 0, 1, 0));
            Assert.Single(Sketch.SketchCircles3D);
            done(() => Send(NEW_POINT_7, 1, 1, 1));
            Assert.Single(Sketch.SketchPoints3D);
            done(() => Send(NEW_ARC_15, 1, 0, 0, 0, 1, 0, -1, 0, 0));
            // The middle point (0, 1, 0), scaled by 100, is expected back as the arc's midpoint.
            Assert.Equal("(0, 100, 0)", Sketch.SketchArcs3D[0].MidPoint.ToString());
            // One term per sketch message, in the order sent: the line, the polyline, the circle,
            // the point and the arc.
            Assert.Equal(2 + 4 + 1 + 1 + 1, Sketch.GeometricConstraints3D.Count);
            // B-rep factory: base features, revolve, extrude and sweep features.
            done(() => Send(NEW_POLYGON_9, 0, 0, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0));
            done(() => Send(NEW_BOX_11, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0, 1));
            Assert.Equal(new[] { 1, 12 }, Def.Features.NonParametricBaseFeatures.Select(f => ((SurfaceBodyDefinition)((SurfaceBody)f.BRepEntities[0]).Inputs[0]).LumpDefinitions[0].FaceShellDefinitions[0].FaceDefinitions.Count));
            done(() => Send(NEW_SPHERE_10, 1, 1, 1, 0.5));
            // The last number, 0.5, scaled by 100 gives the 50 expected for the X of the profile
            // arc's end point, measured in the profile sketch.
            Assert.Equal(50, Def.Features.RevolveFeatures[0].Profile.Sketch.SketchArcs[0].EndSketchPoint.Geometry.X, 9);
            done(() => Send(NEW_CYLINDER_12, 0, 0, 0, 0, 0, 2, 0.25));
            // From (0, 0, 0) to (0, 0, 2) the distance is 2 × 100 = 200, and 0.25 becomes a circle
            // radius of 25.
            Assert.Equal(200.0, (double)Def.Features.ExtrudeFeatures[0].Distance, 9);
            Assert.Equal(25, Def.Features.ExtrudeFeatures[0].Profile.Sketch.SketchCircles[0].Radius, 9);
            done(() => Send(NEW_FLEX_TUBE_14, 0, 0, 0, 1, 0, 0, 1, 1, 0, 0.1));
            done(() => Send(NEW_BEND_16, 1, 0, 0, 0, 1, 0, -1, 0, 0, 0, 1, 0, 0.1));
            Assert.Equal(2, Def.Features.SweepFeatures.Count);
            done(() => Send(NEW_EXTRUSION_17, 0, 0, 1, 0, 1, 1, 0, 1, 0.5, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0, 1));
            Assert.Equal(4, Def.Features.ExtrudeFeatures[1].Profile.Sketch.SketchLines.Count);
            Assert.Equal(PartFeatureExtentDirectionEnum.kNegativeExtentDirection, Def.Features.ExtrudeFeatures[1].Direction);
            // Client graphics by default for point clouds and meshes.
            done(() => Send(NEW_POINTS_8, 0, 0, 0, 1, 0, 0, 0, 1, 0));
            done(SendQuad);
            GraphicsNode[] nodes = Def.ClientGraphicsCollection["Talverio Client Graphics Collection"].ToArray();
            Assert.Equal(9, ((PointGraphics)nodes[0][0]).CoordinateSet.Coordinates.Length);
            // The quad is split into two triangles with one-based indices, divided along the
            // diagonal from its first corner to its third.
            Assert.Equal(new[] { 1, 2, 3, 1, 3, 4 }, ((TriangleGraphics)nodes[1][0]).CoordinateIndexSet.Indices);
        }

        [Fact]
        public void UnknownAndUndecodableMessagesAreDropped()
        {
            Load();
            Press("open");
            // Sends an unknown kind 3, then CLEAR_POINTS_18 with no numbers, then a line with only
            // three of its six numbers.
            foreach (Action send in new Action[] { () => Send((PROTO_CMD_DATA_NAMES)3, 1), () => Send(CLEAR_POINTS_18), () => Send(NEW_LINE_4, 1, 2, 3) })
            {
                send();
                Press("done");
                Assert.Equal(0, memory.test_messageLoop());
            }
            Assert.Empty(Def.Sketches3D);
            // Each dropped message still counts as one view update: three messages give three
            // updates.
            Assert.Equal(3, app.ActiveView.Updates);
        }

        [Fact]
        public void NothingWaitingDoesNothing()
        {
            Load();
            Press("open");
            Press("done");
            Assert.Empty(Def.Sketches3D);
            Assert.Equal(0, app.ActiveView.Updates);
        }

        [Fact]
        public void ClearRemovesOnlyTheTransientGraphics()
        {
            Load();
            Press("open");
            Send(NEW_POINTS_8, 0, 0, 0);
            Press("done");
            Send(NEW_POINT_7, 0, 0, 0);
            Press("done");
            Press("clear");
            Assert.Empty(Def.ClientGraphicsCollection);
            Assert.Single(Sketch.SketchPoints3D);
            // A second clear with nothing left to remove must not throw.
            Press("clear");
        }

        [Fact]
        public void ActivationReadsAndDeactivationSavesTheSettings()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Key))
            {
                key.SetValue("UseYAsUpAxis", 1);
                key.SetValue("LockAllSketchElements", 0);
                key.SetValue("SketchName", "Scan");
            }
            TalverioAddInServer addIn = Load();
            RibbonPanel panel = app.UserInterfaceManager.Ribbons["Part"].RibbonTabs["id_AddInsTab"].RibbonPanels.Single();
            Assert.Equal(new[] { "privelor_config_plugin", "privelor_clear_transient_graphics" }, panel.CommandControls.Select(b => b.InternalName));
            Press("open");
            Send(NEW_LINE_4, 1, 2, 3, 4, 5, 6);
            Press("done");
            SketchLine3D line = Def.Sketches3D["Scan"].SketchLines3D.Single();
            // With Y as the up axis, (1, 2, 3) becomes (200, 300, 100): each axis takes the next
            // input coordinate, wrapping around, times 100.
            Assert.Equal("(200, 300, 100)", line.StartPoint.ToString());
            // LockAllSketchElements set to 0 leaves the sketch without constraints.
            Assert.Empty(Def.Sketches3D["Scan"].GeometricConstraints3D);

            // Changed after loading, so the saved value shows that deactivation writes the current
            // setting, not the one it read.
            addIn.Config_sketchName = "Other";
            // Marshal.ReleaseComObject refuses a non-COM object; the add-in's catch then shows a
            // MessageBox, which throws without a display. Everything before it has run.
            Assert.NotNull(Record.Exception(() => addIn.Deactivate()));
            Assert.Equal("Other", Registry.CurrentUser.OpenSubKey(Key).GetValue("SketchName"));
            Assert.Empty(app.UserInterfaceManager.Ribbons["Part"].RibbonTabs["id_AddInsTab"].RibbonPanels);
            // Sent after deactivation: open and done no longer build it, so only the Scan sketch
            // exists and it has no points.
            Send(NEW_POINT_7, 0, 0, 0);
            Press("open");
            Press("done");
            Assert.Single(Def.Sketches3D);
            Assert.Empty(Def.Sketches3D["Scan"].SketchPoints3D);
        }

        [Theory]
        [InlineData(ExportTypeEnum.SketchModel, 1, 5, 0, 0)]
        [InlineData(ExportTypeEnum.ObjectModel, 0, 0, 1, 0)]
        [InlineData(ExportTypeEnum.TemporaryModel, 0, 0, 0, 2)]
        public void ExportTypeChoosesTheFactoryForPointsAndMeshes(ExportTypeEnum type, int sketchPoints, int sketchLines, int baseFeatures, int graphicsNodes)
        {
            // Per export type, the rows give the counts that one point message and one quad
            // produce. With ObjectModel the point message adds nothing to any of these counts.
            TalverioAddInServer addIn = Load();
            addIn.Config_pointcloudExportType = type;
            addIn.Config_meshExportType = type;
            Press("open");
            Send(NEW_POINTS_8, 1, 1, 1);
            Press("done");
            SendQuad();
            Press("done");
            Assert.Equal(sketchPoints, Def.Sketches3D.Sum(s => s.SketchPoints3D.Count));
            Assert.Equal(sketchLines, Def.Sketches3D.Sum(s => s.SketchLines3D.Count));
            Assert.Equal(baseFeatures, Def.Features.NonParametricBaseFeatures.Count);
            Assert.Equal(graphicsNodes, Def.ClientGraphicsCollection.Sum(c => c.Count));
        }

        [Theory]
        [InlineData(null, null, null, 1000u, 250u, ExportTypeEnum.TemporaryModel)]
        [InlineData(0, 0, 0, 1u, 1u, ExportTypeEnum.SketchModel)]
        [InlineData(50000, 5000, 1, 10000u, 3000u, ExportTypeEnum.ObjectModel)]
        [InlineData(-5, 2999, 7, 10000u, 2999u, ExportTypeEnum.TemporaryModel)]
        public void SettingsRoundTripClampedWithFallbacks(int? points, int? faces, int? type, uint expectedPoints, uint expectedFaces, ExportTypeEnum expectedType)
        {
            // Unset values fall back to 1000 points, 250 faces and TemporaryModel, and 0 is raised
            // to 1. 50000 and 5000 are cut to 10000 and 3000. -5 yields 10000, 2999 is kept, and
            // type 7 falls back to TemporaryModel.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Key))
            {
                if (points.HasValue) key.SetValue("PointCloudExportMaxPoints", points.Value);
                if (faces.HasValue) key.SetValue("MeshExportMaxFaces", faces.Value);
                if (type.HasValue) key.SetValue("PointCloudExportType", type.Value);
                if (type.HasValue) key.SetValue("MeshExportType", type.Value);
            }
            TalverioAddInServer addIn = Load();
            // The settings never written here keep their defaults: Y is not up, sketch elements
            // are locked, and the sketch is named Talverio Sketch.
            Assert.Equal(new object[] { expectedPoints, expectedFaces, expectedType, expectedType, false, true, "Talverio Sketch" },
                new object[] { addIn.Config_MaxSketchPointsForPointClouds, addIn.Config_MaxFacesForMeshExport, addIn.Config_pointcloudExportType, addIn.Config_meshExportType, addIn.Config_useYAsUpAxis, addIn.Config_lockSketchElements, addIn.Config_sketchName });
            // Deactivate throws at its end, as in the activation test, but the settings are saved
            // before that point.
            Record.Exception(() => addIn.Deactivate());
            RegistryKey saved = Registry.CurrentUser.OpenSubKey(Key);
            // The saved values are the clamped ones, written as integers, with the two flags as 0
            // and 1.
            Assert.Equal(new object[] { (int)expectedPoints, (int)expectedFaces, (int)expectedType, (int)expectedType, 0, 1, "Talverio Sketch" },
                new[] { "PointCloudExportMaxPoints", "MeshExportMaxFaces", "PointCloudExportType", "MeshExportType", "UseYAsUpAxis", "LockAllSketchElements", "SketchName" }.Select(n => saved.GetValue(n)));
        }
    }
}
