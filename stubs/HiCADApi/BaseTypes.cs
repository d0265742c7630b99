// Stand-in for the HiCAD API's ISD.BaseTypes: lengths.
namespace ISD.BaseTypes
{
    public class Extent
    {
        public Extent(double value)
        {
            Value = value;
        }

        public double Value { get; }

        public static explicit operator double(Extent extent)
        {
            return extent.Value;
        }
    }

    public class OrientedExtent
    {
        private OrientedExtent(double value)
        {
            Value = value;
        }

        public double Value { get; }

        public static implicit operator OrientedExtent(Extent extent)
        {
            return new OrientedExtent(extent.Value);
        }
    }
}
