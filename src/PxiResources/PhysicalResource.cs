/*
 * Acts as a value key for a resource on a bus segment. Two instances are equal when segment and
 * resource match, and ToString joins their description attributes with a colon.
 */
using System.Text;
using Keysight.ModularInstruments.Utility;

namespace Keysight.ModularInstruments.Core.PxiResources
{
    internal class PhysicalResource
    {
        public PhysicalResource(PxiBusSegments segment, PxiResources resource)
        {
            Segment = segment;
            Resource = resource;
        }

        public PxiBusSegments Segment { get; private set; }
        public PxiResources Resource { get; private set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(Description.GetAttribute(Segment)).Append(":").Append(Description.GetAttribute(Resource));
            return sb.ToString();
        }

        public override bool Equals(object obj)
        {
            var other = obj as PhysicalResource;
            if (other == null)
                return false;

            return Segment == other.Segment && Resource == other.Resource;
        }

        public override int GetHashCode()
        {
            // Segment is shifted above the low 8 bits and OR-ed with Resource, so segment 2 with
            // resource 5 hashes to 0x205. Equal objects always get equal hashes.
            return ((int)Segment << 8) | (int)Resource;
        }
    }
}
