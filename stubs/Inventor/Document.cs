// Stand-in for Inventor's documents, component definitions, features, work planes and appearance assets, as the add-in calls them.
using System;
using System.Collections.Generic;

namespace Inventor
{
    public enum DocumentTypeEnum { kPartDocumentObject, kAssemblyDocumentObject }

    public class Document
    {
        /// <summary>
        /// Inventor returns a NonParametricBaseFeature from AddByDefinition, but this stub returns
        /// nothing and keeps only the definition.
        /// </summary>
        protected Document(DocumentTypeEnum documentType) { DocumentType = documentType; }
        public DocumentTypeEnum DocumentType { get; }
    }

    public class PartDocument : Document
    {
        public PartDocument() : base(DocumentTypeEnum.kPartDocumentObject) { }
        public PartComponentDefinition ComponentDefinition { get; } = new PartComponentDefinition();
        public GraphicsDataSetsCollection GraphicsDataSetsCollection { get; } = new GraphicsDataSetsCollection();
        public Assets Assets { get; } = new Assets();
        /// <summary>Appearance is the only asset type made here, so every asset is one.</summary>
        public Assets AppearanceAssets => Assets;
    }

    public class AssemblyDocument : Document
    {
        public AssemblyDocument() : base(DocumentTypeEnum.kAssemblyDocumentObject) { }
        public ComponentDefinition ComponentDefinition { get; } = new ComponentDefinition();
    }

    public class ComponentDefinition
    {
        public ClientGraphicsCollection ClientGraphicsCollection { get; } = new ClientGraphicsCollection();
    }

    public class PartComponentDefinition : ComponentDefinition
    {
        public Sketches3D Sketches3D { get; } = new Sketches3D();
        public PlanarSketches Sketches { get; } = new PlanarSketches();
        public WorkPlanes WorkPlanes { get; } = new WorkPlanes();
        public PartFeatures Features { get; } = new PartFeatures();
    }

    public enum AssetTypeEnum { kAssetTypeAppearance }

    public class Assets : NamedList<Asset>
    {
        // The values an asset of a category starts with: those the add-in sets on a "Generic" appearance.
        private static readonly Dictionary<string, Func<AssetValue[]>> s_categories = new Dictionary<string, Func<AssetValue[]>>
        {
            ["Generic"] = () => new AssetValue[] { new ColorAssetValue("generic_diffuse"), new FloatAssetValue("generic_reflectivity_at_0deg"), new FloatAssetValue("generic_reflectivity_at_90deg") },
        };

        public Assets() : base(a => a.Name) { }
        public Asset Add(AssetTypeEnum assetType, string category, string name, string displayName)
        {
            Asset asset = new Asset(assetType, name, displayName);
            asset.AddRange(s_categories[category]());
            Add(asset);
            return asset;
        }
    }

    public class Asset : NamedList<AssetValue>
    {
        public Asset(AssetTypeEnum assetType, string name, string displayName) : base(v => v.Name) { AssetType = assetType; Name = name; DisplayName = displayName; }
        public AssetTypeEnum AssetType { get; }
        public string Name { get; }
        public string DisplayName { get; }
    }

    public class AssetValue
    {
        public AssetValue(string name) { Name = name; }
        public string Name { get; }
    }

    public class ColorAssetValue : AssetValue
    {
        public ColorAssetValue(string name) : base(name) { }
        public Color Value { get; set; }
    }

    public class FloatAssetValue : AssetValue
    {
        public FloatAssetValue(string name) : base(name) { }
        public double Value { get; set; }
    }

    public enum PartFeatureOperationEnum { kJoinOperation }
    public enum PartFeatureExtentDirectionEnum { kPositiveExtentDirection, kNegativeExtentDirection }
    public enum SweepProfileOrientationEnum { kNormalToPath }
    public enum BaseFeatureOutputTypeEnum { kSolidOutputType }

    public class PartFeatures
    {
        public NonParametricBaseFeatures NonParametricBaseFeatures { get; } = new NonParametricBaseFeatures();
        public ExtrudeFeatures ExtrudeFeatures { get; } = new ExtrudeFeatures();
        public RevolveFeatures RevolveFeatures { get; } = new RevolveFeatures();
        public SweepFeatures SweepFeatures { get; } = new SweepFeatures();
        public Path CreatePath(object curve) => new Path(curve);
    }

    public class Path
    {
        public Path(object curve) { Curve = curve; }
        public object Curve { get; }
    }

    /// <summary>Each base feature is kept as the definition it was added by.</summary>
    public class NonParametricBaseFeatures : List<NonParametricBaseFeatureDefinition>
    {
        public NonParametricBaseFeatureDefinition CreateDefinition() => new NonParametricBaseFeatureDefinition();
        /// <summary>
        /// Inventor returns a NonParametricBaseFeature from AddByDefinition, but this stub returns
        /// nothing and keeps only the definition.
        /// </summary>
        public void AddByDefinition(NonParametricBaseFeatureDefinition definition) => Add(definition);
    }

    public class NonParametricBaseFeatureDefinition
    {
        public ObjectCollection BRepEntities { get; set; }
        public BaseFeatureOutputTypeEnum OutputType { get; set; }
    }

    /// <summary>Each extrusion is kept as the definition it was added by.</summary>
    public class ExtrudeFeatures : List<ExtrudeDefinition>
    {
        /// <summary>
        /// Inventor's ExtrudeFeatures.Add(definition) builds the feature and returns an
        /// ExtrudeFeature. Here the definition goes in through List.Add, which returns nothing and
        /// builds no feature.
        /// </summary>
        public ExtrudeDefinition CreateExtrudeDefinition(Profile profile, PartFeatureOperationEnum operation) => new ExtrudeDefinition(profile, operation);
    }

    public class ExtrudeDefinition
    {
        public ExtrudeDefinition(Profile profile, PartFeatureOperationEnum operation) { Profile = profile; Operation = operation; }
        public Profile Profile { get; }
        public PartFeatureOperationEnum Operation { get; }
        public object Distance { get; private set; }
        public PartFeatureExtentDirectionEnum Direction { get; private set; }
        public void SetDistanceExtent(object distance, PartFeatureExtentDirectionEnum direction) { Distance = distance; Direction = direction; }
    }

    public class RevolveFeatures : List<RevolveFeature>
    {
        public RevolveFeature AddFull(Profile profile, object axisEntity, PartFeatureOperationEnum operation)
        {
            RevolveFeature feature = new RevolveFeature(profile, axisEntity, operation);
            Add(feature);
            return feature;
        }
    }

    public class RevolveFeature
    {
        public RevolveFeature(Profile profile, object axisEntity, PartFeatureOperationEnum operation) { Profile = profile; AxisEntity = axisEntity; Operation = operation; }
        public Profile Profile { get; }
        public object AxisEntity { get; }
        public PartFeatureOperationEnum Operation { get; }
    }

    public class SweepFeatures : List<SweepFeature>
    {
        /// <summary>
        /// This stub ignores the taper argument and keeps no taper on the feature, unlike Inventor,
        /// which applies the taper angle to the sweep.
        /// </summary>
        public SweepFeature AddUsingPath(Profile profile, Path path, PartFeatureOperationEnum operation, SweepProfileOrientationEnum orientation, object taper)
        {
            SweepFeature feature = new SweepFeature(profile, path, operation, orientation);
            Add(feature);
            return feature;
        }
    }

    public class SweepFeature
    {
        public SweepFeature(Profile profile, Path path, PartFeatureOperationEnum operation, SweepProfileOrientationEnum orientation) { Profile = profile; Path = path; Operation = operation; Orientation = orientation; }
        public Profile Profile { get; }
        public Path Path { get; }
        public PartFeatureOperationEnum Operation { get; }
        public SweepProfileOrientationEnum Orientation { get; }
    }

    public class WorkPlanes : List<WorkPlane>
    {
        /// <summary>
        /// This stub ignores the construction flag and always makes a plain work plane, unlike
        /// Inventor, which makes a construction plane when the flag is true.
        /// </summary>
        public WorkPlane AddFixed(Point origin, UnitVector xAxis, UnitVector yAxis, bool construction)
        {
            WorkPlane plane = new WorkPlane(origin, xAxis, yAxis);
            Add(plane);
            return plane;
        }

        /// <summary>
        /// The plane through the point whose normal is the curve's tangent there; its sketch axes
        /// are any two unit vectors that complete the normal to a right-handed frame.
        /// </summary>
        public WorkPlane AddByNormalToCurve(object curve, object point)
        {
            // This stub handles only a 3D sketch line or a 3D sketch arc; any other curve fails
            // the cast with InvalidCastException, whereas Inventor also accepts other curves.
            Point p = (Point)point;
            double[] tangent;
            if (curve is SketchLine3D line)
            {
                tangent = Vec.Sub(line.EndPoint, line.StartPoint);
            }
            else
            {
                SketchArc3D arc = (SketchArc3D)curve;
                double[] a = Vec.Sub(arc.MidPoint, arc.StartPoint), b = Vec.Sub(arc.EndPoint, arc.StartPoint), w = Vec.Cross(a, b);
                // Centre of the circle through the three points, relative to the start point.
                double[] c = Vec.Scale(Vec.Cross(Vec.Sub(Vec.Scale(b, Vec.Dot(a, a)), Vec.Scale(a, Vec.Dot(b, b))), w), 1 / (2 * Vec.Dot(w, w)));
                tangent = Vec.Cross(w, Vec.Sub(Vec.Sub(Vec.Of(p), Vec.Of(arc.StartPoint)), c));
            }
            double[] n = new UnitVector(tangent).ToArray();
            UnitVector xAxis = new UnitVector(Vec.Cross(n, Math.Abs(n[0]) < 0.9 ? new double[] { 1, 0, 0 } : new double[] { 0, 1, 0 }));
            UnitVector yAxis = new UnitVector(Vec.Cross(n, xAxis.ToArray()));
            WorkPlane plane = new WorkPlane(p, xAxis, yAxis);
            Add(plane);
            return plane;
        }
    }

    public class WorkPlane
    {
        public WorkPlane(Point origin, UnitVector xAxis, UnitVector yAxis) { Origin = origin; XAxis = xAxis; YAxis = yAxis; }
        public Point Origin { get; }
        public UnitVector XAxis { get; }
        public UnitVector YAxis { get; }
        public bool Visible { get; set; } = true;
    }
}
