/*
 * Holds per-line meshing and support settings in LineAttributes, and StructElementBase, the
 * abstract two-node element that GSA-style structure elements inherit. The base class keeps end
 * nodes, end releases, property, orientation node and rotation in internal arrays and fields, and
 * the public properties read and write them. The copy constructor gives each copy its own node,
 * axis and release arrays, so editing a duplicate does not change the source.
 */
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Rhino.Geometry;
using ZenviNia.Structure.GSA;

namespace ZenviNia.Structure.Elements
{
    public class LineAttributes
    {
        /// <summary>
        /// Defaults for a line: meshed into 5 elements, unit element lengths at both ends, unit
        /// size and ratio, and no tied interface.
        /// </summary>
        public int mAxisID = 0;
        public int mLoID = 1;
        public int mLoNodeID = 1;
        public string mName = "";
        public Color mCol = Color.Empty;
        public StructNodeRestraint mRestraint = new StructNodeRestraint();
        public StructNodeSupport mSupport = new StructNodeSupport();
        public STEPDEFINITION mStepDefinition;
        public double mElemLenStart = 1.0;
        public double mElemLenEnd = 1.0;
        public int mNumElements = 5;
        public double mSize = 1.0;
        public double mRatio = 1.0;
        public LINETIEDINT mTiedInterface = LINETIEDINT.NO;
        public LineAttributes() { }
        /// <summary>
        /// Takes over only restraint, support, step definition, end element lengths, element count
        /// and tied interface; axis, ids, name, colour, size and ratio keep their defaults.
        /// </summary>
        public LineAttributes(LineAttributes atts)
        {
            mRestraint = atts.mRestraint;
            mSupport = atts.mSupport;
            mStepDefinition = atts.mStepDefinition;
            mElemLenStart = atts.mElemLenStart;
            mElemLenEnd = atts.mElemLenEnd;
            mNumElements = atts.mNumElements;
            mTiedInterface = atts.mTiedInterface;
        }
    }
    public abstract class StructElementBase : TEKLA.TEKLAModelObject
    {
        public int NodeA
        {
            get { return nodes[0]; }
            // Creates a two-slot array if nodes is null, so either end can be set first.
            set { if (nodes == null) nodes = new int[2]; nodes[0] = value; }
        }
        public int NodeB
        {
            get { return nodes[1]; }
            set { if (nodes == null) nodes = new int[2]; nodes[1] = value; }
        }
        public StructElementRelease ReleaseA
        {
            // Returns null until a release has been set on either end.
            get { return releases == null ? null : releases[0]; }
            // On first write to either end, both slots are filled with new default releases, so
            // setting A also gives B a default release instead of null.
            set { if (releases == null) releases = new StructElementRelease[] {  new StructElementRelease(), new StructElementRelease() }; releases[0] = value; }
        }
        public StructElementRelease ReleaseB
        {
            get { return releases == null ? null : releases[1]; }
            set { if (releases == null) releases = new StructElementRelease[] {  new StructElementRelease(), new StructElementRelease() }; releases[1] = value; }
        }
        public virtual int OrientNode { get { return orientNode; } set { this.orientNode = value; } }
        /// <summary>
        /// A NaN rotation reads as 0. The setter goes through the virtual RotationAngleValue, so
        /// subclasses that override it also see writes made here.
        /// </summary>
        public virtual double RotationAngle { get { return double.IsNaN(mDegreesRotation) ? 0 : mDegreesRotation; } set { RotationAngleValue = value; } }
        public int PropID
        {
            get { return this.propId; }
            set { this.propId = value; }
        }
        public int GroupID
        {
            get { return this.mGroup; }
            set { this.mGroup = value; }
        }
        internal virtual double RotationAngleValue { get { return mDegreesRotation; } set { mDegreesRotation = value; } }

        internal int[] nodes = new int[2];
        internal int propId;
        internal int orientNode;
        private double mDegreesRotation;
        internal Vector3d[] localAxes;
        internal StructElementRelease[] releases;
        /// <summary>
        /// Starts true; the copy constructor does not copy it, so a duplicate is enabled again.
        /// </summary>
        internal bool isEnabled = true;
        /// <summary>
        /// The two ends get distinct negative ids (-1 and -2) that no real node uses until they are
        /// assigned.
        /// </summary>
        public StructElementBase() { nodes = new int[] { -1, -2 }; }
        /// <summary>
        /// Leaves nodes at the field initializer's two zeros, not the -1/-2 of the default
        /// constructor.
        /// </summary>
        internal StructElementBase(int id) { ID = id; }
        internal StructElementBase(StructElementBase dup):base(dup)
        {
            propId = dup.propId;
            // Copying through a List gives a new array, so the duplicate's node ids change
            // independently of the source.
            nodes = new List<int>(dup.nodes).ToArray();
            orientNode = dup.orientNode;
            mDegreesRotation = dup.mDegreesRotation;
            if(dup.localAxes != null)
            {
                // GetUpperBound(0) is the last index, so the new array has j + 1 slots; for three
                // axes j is 2.
                int i, j = dup.localAxes.GetUpperBound(0);
                localAxes = new Vector3d[j + 1];
                for (i = 0; i <= j; i++)
                    localAxes[i] = dup.localAxes[i];
            }
            if (dup.releases != null)
            {
                int i, j = dup.releases.GetUpperBound(0);
                releases = new StructElementRelease[j + 1];
                for (i = 0; i <= j; i++)
                    releases[i] = dup.releases[i].Duplicate();
            }
        }
    }
}
