/*
 * Represents one structural analysis element: a curve, area or volume defined by node ids, a
 * section property id, end offsets, end releases and orientation settings. Elements are read from
 * a delimited text record by Parse, which calls initFromFields, or are configured from the nested
 * attribute classes through setAtts and ApplyTo. EffectiveCurve builds the working axis from the
 * stored axis curve, or from the start and end points, shifted by the offsets held in localAxes.
 * OrientationPlane hands that axis and the orientation fields to CurveConverter.dbm, and the
 * resulting plane drives the section curve, brep and mesh built from the section found in
 * ModelStore. Geometry is kept in model coordinates and converted with the SolviFen transforms at
 * the public accessors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using ZenviNia.Geometry;
using ZenviNia.Structure.Props;

namespace ZenviNia.Structure.Elements
{

    [Serializable()]
    public class StructElem: StructElementBase
    {
        #region OrientationAxis
        /// <summary>
        /// Maps an axis name to an AXIS value by comparing it, ignoring case, with several resource
        /// strings. The checks are independent ifs rather than else-ifs, so a later match overrides
        /// an earlier one, and a string that matches none leaves NA.
        /// </summary>
        protected internal class OrientationAxis
        {
            public enum AXIS { X, Y, Z , NEGX, NEGY, NEGZ, NA };
            internal AXIS mAxis = AXIS.NA;
            internal OrientationAxis(string str)
            {
                if (string.Compare(StringResources.LookupString(17088), str, true) == 0)
                    mAxis = AXIS.X;
                if (string.Compare(StringResources.LookupString(48140), str, true) == 0)
                    mAxis = AXIS.Y;
                if (string.Compare(StringResources.LookupString(48597), str, true) == 0)
                    mAxis = AXIS.Z;
                if (string.Compare(StringResources.LookupString(48587), str, true) == 0)
                    mAxis = AXIS.NEGX;
                if (string.Compare(StringResources.LookupString(48579), str, true) == 0)
                    mAxis = AXIS.NEGY;
                if (string.Compare(StringResources.LookupString(48392), str, true) == 0)
                    mAxis = AXIS.NEGZ;
            }
            /// <summary>
            /// Turns the axis back into a resource string, one per value; NA falls to the final
            /// branch.
            /// </summary>
            public override string ToString()
            {
                if (mAxis == AXIS.X)
                    return StringResources.LookupString(48859);
                else if (mAxis == AXIS.Y)
                    return StringResources.LookupString(48857);
                else if (mAxis == AXIS.Z)
                    return StringResources.LookupString(48863);
                else if (mAxis == AXIS.NEGX)
                    return StringResources.LookupString(47387);
                else if (mAxis == AXIS.NEGY)
                    return StringResources.LookupString(47403);
                else if (mAxis == AXIS.NEGZ)
                    return StringResources.LookupString(47832);
                else
                    return StringResources.LookupString(47837);
            }
        }
        #endregion
        protected enum POS { CENT, ABOV, BELO } ;
        protected static string mDefaultRelese = StringResources.LookupString(48610);
        public enum ELEMTYPE { CURVE, AREA, VOLUME, MASS };

        protected double mOffset = 0;
        protected POS mPos = POS.CENT;

        /// <summary>
        /// Starts as a zero translation. It is loaded from the last field of a parsed record and
        /// applied to section geometry in getBrepWorker and BuildMesh whenever it is valid.
        /// </summary>
        protected Transform mSectTransform = Transform.Translation(0, 0, 0);

        protected Vector3d mNorm = Vector3d.Unset;
        /// <summary>
        /// These orientation defaults, together with mVerticalDirection and car, are passed
        /// unchanged to CurveConverter.dbm by BuildOrientationPlane.
        /// </summary>
        protected OrientationAxis.AXIS mOrientionAxisWhenVertical = OrientationAxis.AXIS.Z;

        protected Vector3d mDefaultDirectionWhenNonVertical = Vector3d.ZAxis;
        protected Vector3d mVerticalDirection = Vector3d.ZAxis;
        protected Vector3d mDefaultDirectionWhenVertical = Vector3d.YAxis;
        protected OrientationAxis.AXIS mOrientationAxisWhenNonVertical = OrientationAxis.AXIS.Z;
        /// <summary>
        /// Cosine of one degree, about 0.99985, passed as the final argument to CurveConverter.dbm.
        /// </summary>
        private static double car = Math.Cos(1 * Math.PI / 180);

        /// <summary>
        /// Held in model coordinates. The Curve property converts to and from CAD coordinates,
        /// while mAxisCurve exposes the stored instance directly.
        /// </summary>
        private Curve axisCurve;
        /// <summary>
        /// Unset means there is no orientation point, so OrientationPlane passes Point3d.Unset to
        /// the plane builder. ComputeRotationAngle sets this field only for the moment it takes to
        /// build one plane.
        /// </summary>
        private Vector3d startOffsetVector = Vector3d.Unset;

        internal Vector3d startOffset { get { return startOffsetVector; } set { startOffsetVector = value; } }
        /// <summary>
        /// When there is no axis curve, startPoint and endPoint both have to be valid for
        /// EffectiveCurve and GetOffsetLine to produce a line.
        /// </summary>
        internal Point3d startPoint = Point3d.Unset;
        internal Point3d endPoint = Point3d.Unset;
        internal ELEMTYPE elemType = ELEMTYPE.CURVE;
        /// <summary>
        /// Number of offset slots that StructFiniteElemAtts.ApplyTo allocates in localAxes.
        /// </summary>
        internal int offsetCount = 0;
        internal int elemGroup = 0;
        internal double elemLength;
        /// <summary>
        /// Parsed from the record by enum name and passed to the section geometry through
        /// CardinalPoint.
        /// </summary>
        internal Ifc.IfcCardinalPointReference cardinalRef;

        public StructElem(int id)
            : base(id)
        {
        }
        /// <summary>
        /// The explicit cast requires elem to be a StructElementBase and throws
        /// InvalidCastException otherwise. Only NodeA and NodeB are taken as nodes, so the result
        /// is a two-node element.
        /// </summary>
        public StructElem(IStructElement elem)
            : base((StructElementBase)elem)
        {
            propId = elem.PropID;
            nodes = new int[2] { elem.NodeA, elem.NodeB };
        }

        public Mesh Face { get { return null; } }
        /// <summary>
        /// The getter hands out a duplicate converted to CAD coordinates, so callers cannot change
        /// the stored curve. The setter stores a converted duplicate, and null clears the axis.
        /// </summary>
        public Curve Curve 
        { 
            get 
            {
                Curve rc = axisCurve == null ? null : axisCurve.DuplicateCurve();
                if (rc == null)
                    return null;
                rc.Transform(ZenviNia.SolviFen.SolviFen.mXformToCAD);
                return rc;
            }
            set
            {
                if (value == null)
                    axisCurve = null;
                else
                {
                    axisCurve = value.DuplicateCurve();
                    axisCurve.Transform(ZenviNia.SolviFen.SolviFen.mXformFromCAD);
                }
            }
        }
        /// <summary>
        /// Builds a new mesh on every access and brings it to CAD size with a uniform scale by
        /// mScaleToCAD.
        /// </summary>
        public Mesh MeshRep
        {
            get
            {
                Mesh m = BuildMesh();
                if (m != null)
                    m.Scale(ZenviNia.SolviFen.SolviFen.mScaleToCAD);
                return m;
            }
        }
        /// <summary>
        /// Unlike Curve, this neither duplicates nor converts coordinates, so changes made through
        /// it affect the element directly.
        /// </summary>
        public Curve mAxisCurve { get { return axisCurve; } set { axisCurve = value; } }

        internal bool IsCurve()
        {
            return elemType == ELEMTYPE.CURVE;
        }
        internal bool IsArea()
        {
            return elemType == ELEMTYPE.AREA;
        }
        internal bool IsVolume()
        {
            return elemType == ELEMTYPE.VOLUME;
        }
        public ELEMTYPE Type
        {
            get { return elemType; }
        }

        /// <summary>
        /// Copy constructor. The axis curve is duplicated so that the copy and the source do not
        /// share geometry; the remaining fields are copied by assignment.
        /// </summary>
        internal StructElem(StructElem a)
            : base(a)
        {
            elemType = a.elemType;
            cardinalRef = a.cardinalRef;
            startPoint = a.startPoint;
            endPoint = a.endPoint;

            if (a.mAxisCurve != null)
                mAxisCurve = a.mAxisCurve.DuplicateCurve();

            elemGroup = a.elemGroup;
            mOrientionAxisWhenVertical = a.mOrientionAxisWhenVertical;
            mOrientationAxisWhenNonVertical = a.mOrientationAxisWhenNonVertical;
            mDefaultDirectionWhenVertical = a.mDefaultDirectionWhenVertical;
            mVerticalDirection = a.mVerticalDirection;
            startOffsetVector = a.startOffsetVector;
            elemLength = a.elemLength;

            mOffset = a.mOffset;
            offsetCount = a.offsetCount;
            mSectTransform = a.mSectTransform;
            elemLength = a.elemLength;
            mNorm = a.mNorm;
            mPos = a.mPos;
        }
        public StructElem()
        {
        }
        internal StructElem(int id, int pID, int nA, int nB)
            : this(id, pID, new int[] { nA, nB })
        {
        }
        /// <summary>
        /// The element type is inferred from the node count: exactly two nodes give CURVE, any
        /// other count gives AREA. A null array throws here.
        /// </summary>
        internal StructElem(int id, int pID, int[] nodes) 
            : base(id)
        {
            propId = pID;
            this.nodes = nodes;
            elemType = nodes.Length == 2 ? ELEMTYPE.CURVE : ELEMTYPE.AREA;
        }

        /// <summary>
        /// Creates a two-node curve element with property id 1 and node ids -1 and -2.
        /// </summary>
        internal static StructElem CreateDefault(int i)
        {
            return new StructElem(i, 1, -1, -2);
        }

        public override string ToString()
        {
            return base.ToString();
        }

        /// <summary>
        /// Returns null unless the record starts with the expected prefix. It splits on every
        /// character of the separator resource, and parse errors from initFromFields propagate to
        /// the caller.
        /// </summary>
        internal static StructElem Parse(string str, StructureAnalysisModel sm)
        {
            if (!str.StartsWith(StringResources.LookupString(17094)))
                return null;
            List<string> fs = str.Split(StringResources.LookupString(17138).ToCharArray()).ToList();
            StructElem rc = new StructElem();
            rc.initFromFields(fs);
            return rc;
        }

        /// <summary>
        /// Record layout: index 0 holds the prefix, 1 the ID, 2 a Guid (a malformed value is
        /// ignored), 3 the name, 4 the comment and 5 an integer dummy flag where nonzero means
        /// true. From index 6 the layout is: a node count followed by that many node ids; the
        /// property id, group, element group, orient node and rotation angle; a local-axis count
        /// followed by vector strings; a release count followed by flag strings; the cardinal point
        /// name; and the section transform. For example, fields "2","10","11","5" starting at index
        /// 6 give nodes {10,11} and propId 5.
        /// </summary>
        protected override void initFromFields(List<string> fields)
        {
            int i = 6;
            ID = int.Parse(fields[1]);
            if (!string.IsNullOrEmpty(fields[2]))
                try { Guid = new Guid(fields[2]); }
                catch (Exception) { }
            Name = fields[3];
            mComment = fields[4];
            Dummy = Convert.ToBoolean(int.Parse(fields[5]));
            int i2 = int.Parse(fields[i++]);
            int i4;
            // A count of zero or less leaves the existing array as it is instead of clearing it.
            // The same holds for localAxes and releases below.
            if (i2 > 0)
            {
                nodes = new int[i2];
                for (i4 = 0; i4 < i2; i4++)
                    nodes[i4] = int.Parse(fields[i++]);
            }
            propId = int.Parse(fields[i++]);
            mGroup = int.Parse(fields[i++]);
            elemGroup = int.Parse(fields[i++]);

            orientNode = int.Parse(fields[i++]);
            // double.Parse uses the current culture, so decimal separators in the record have to
            // match it.
            RotationAngleValue = double.Parse(fields[i++]);
            i2 = int.Parse(fields[i++]);
            int i5;
            if (i2 > 0)
            {
                localAxes = new Vector3d[i2];
                for (i5 = 0; i5 < i2; i5++)
                    localAxes[i5] = BasicOpenNurbs.VecFromString(fields[i++]);
            }
            i2 = int.Parse(fields[i++]);
            if (i2 > 0)
            {
                releases = new StructElementRelease[i2];
                for (i5 = 0; i5 < i2; i5++)
                {
                    // Each of the first six characters sets one flag when it is 'R', in the order
                    // x, y, z, xx, yy, zz; any other character leaves that flag false. For
                    // example, "RRFFFR" sets x, y and zz. A string shorter than six characters
                    // throws IndexOutOfRangeException.
                    string s = fields[i++];
                    releases[i5] = new StructElementRelease();
                    if (s[0] == 'R')
                        releases[i5].x = true;
                    if (s[1] == 'R')
                        releases[i5].y = true;
                    if (s[2] == 'R')
                        releases[i5].z = true;
                    if (s[3] == 'R')
                        releases[i5].xx = true;
                    if (s[4] == 'R')
                        releases[i5].yy = true;
                    if (s[5] == 'R')
                        releases[i5].zz = true;
                }
            }
            // Enum.Parse is case-sensitive and throws ArgumentException for a name it does not
            // know.
            cardinalRef = (Ifc.IfcCardinalPointReference)Enum.Parse(typeof(Ifc.IfcCardinalPointReference), fields[i++]);
            mSectTransform = BasicOpenNurbs.XFormFromString(fields[i++]);
        }
        internal virtual bool IsPlanar { get { return false; } }

        /// <summary>
        /// Linear scan over the node ids; throws if nodes is null.
        /// </summary>
        internal bool ContainsNode(int id)
        {
            for(int i=0; i<nodes.Length; i++)
                if(nodes[i] == id)
                    return true;
            return false;
        }
        internal virtual string[] GetAttributeNames()
        {
            return null;
        }

        /// <summary>
        /// For an area, returns the neighbours of node i around the element's ring as {previous,
        /// next}. A quad whose last two ids are equal is treated as a triangle. For example, a quad
        /// {4,7,9,2} with i=9 gives {7,2}. For a curve, it returns the opposite end node. It
        /// returns null for volumes and whenever i is not one of the element's nodes.
        /// </summary>
        internal List<int> GetAdjacentNodes(int i)
        {
            if (IsVolume())
                return null;
            else if (IsArea())
            {
                if (nodes == null)
                    return null;
                if (nodes.GetUpperBound(0) == 2 || nodes[2] == nodes[3])
                {
                    if (nodes[0] == i)
                        return new List<int>(new int[] { nodes[2], nodes[1] });
                    if (nodes[1] == i)
                        return new List<int>(new int[] { nodes[0], nodes[2] });
                    if (nodes[2] == i)
                        return new List<int>(new int[] { nodes[1], nodes[0] });
                }
                else
                {
                    if (nodes[0] == i)
                        return new List<int>(new int[] { nodes[3], nodes[1] });
                    if (nodes[1] == i)
                        return new List<int>(new int[] { nodes[0], nodes[2] });
                    if (nodes[2] == i)
                        return new List<int>(new int[] { nodes[1], nodes[3] });
                    if (nodes[3] == i)
                        return new List<int>(new int[] { nodes[2], nodes[0] });
                }
                return null;
            }
            if (nodes != null)
            {
                if (nodes[0] == i)
                    return new List<int>(new int[] { nodes[1] });
                if (nodes[1] == i)
                    return new List<int>(new int[] { nodes[0] });
            }
            return null;
        }

        /// <summary>
        /// Grows localAxes to at least Pos+1 entries, keeping the existing values, then stores
        /// Offset at index Pos. Every path returns false.
        /// </summary>
        public bool addOffsets(Vector3d Offset, int Pos)
        {
            if (localAxes == null)
                localAxes = new Vector3d[Pos + 1];
            else if (localAxes.GetUpperBound(0) < Pos)
            {
                Vector3d[] offset = new Vector3d[Pos + 1];
                localAxes.CopyTo(offset, 0);
                localAxes = offset;
            }
            localAxes[Pos] = Offset;
            return false;
        }
        /// <summary>
        /// Reverses the node order while keeping nodes[0] as the first node. Two nodes are swapped.
        /// Three nodes swap 1 and 2. Longer non-volume rings reverse nodes[1..i]: {a,b,c,d} becomes
        /// {a,d,c,b}, and {a,b,c,d,e} becomes {a,e,d,c,b}. A single node, or a volume with more
        /// than three nodes, returns false.
        /// </summary>
        public bool flipElem()
        {
            int i = nodes.GetUpperBound(0);
            switch (i)
            {
                case 1:
                    int temp = nodes[0];
                    nodes[0] = nodes[1];
                    nodes[1] =temp;
                    return true;
                case 2:
                    temp = nodes[1];
                    nodes[1] = nodes[2];
                    nodes[2] = temp;
                    return true;
            }
            if (IsVolume())
                return false;
            if (i > 2)
            {
                int numSwaps = i / 2;
                for (int j = 0; j < numSwaps; j++)
                {
                    int temp = nodes[j + 1];
                    nodes[j + 1] = nodes[i - j];
                    nodes[i - j] = temp;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Offsets are added to any existing localAxes rather than replacing them, and only when
        /// one end offset is longer than 0.0005. When localAxes is null, two zero vectors are
        /// created first.
        /// </summary>
        internal virtual void setAtts(StructCurveElemAtts atts)
        {
            if (atts == null)
                return;
            Color = atts.mColor;
            mGroup = atts.mGroup;
            if (!string.IsNullOrEmpty(atts.Name))
                Name = atts.Name;
            Dummy = atts.mDummy;
            if (atts.offsetStart.Length > 0.0005 || atts.offsetEnd.Length > 0.0005)
            {
                if (localAxes == null)
                    localAxes = new Vector3d[] { Vector3d.Zero, Vector3d.Zero };
                if (atts.offsetStart.IsValid)
                    localAxes[0] += atts.offsetStart;
                if (atts.offsetEnd.IsValid)
                    localAxes[1] += atts.offsetEnd;
            }
            // Releases are stored only when at least one end has a flag set or a stiffness that is
            // not NaN. Both ends are then stored, and a null end is replaced with a default
            // release.
            bool releasesExist = false;
            if (atts.releaseStart != null && atts.releaseStart is StructElementRelease)
            {
                StructElementRelease r = (StructElementRelease)atts.releaseStart;
                if (r != null && (r.x || r.y || r.z || r.xx || r.yy || r.zz || !double.IsNaN(r.Sx) || !double.IsNaN(r.Sy) || !double.IsNaN(r.Sz) || !double.IsNaN(r.Sxx) || !double.IsNaN(r.Syy) || !double.IsNaN(r.Szz)))
                    releasesExist = true;
            }
            if (!releasesExist && atts.releaseEnd != null && atts.releaseEnd is StructElementRelease)
            {
                StructElementRelease r = (StructElementRelease)atts.releaseEnd;
                if (r != null && (r.x || r.y || r.z || r.xx || r.yy || r.zz || !double.IsNaN(r.Sx) || !double.IsNaN(r.Sy) || !double.IsNaN(r.Sz) || !double.IsNaN(r.Sxx) || !double.IsNaN(r.Syy) || !double.IsNaN(r.Szz)))
                    releasesExist = true;
            }
            if (releasesExist)
                releases = new StructElementRelease[] { atts.releaseStart == null ? new StructElementRelease() : (StructElementRelease)atts.releaseStart, atts.releaseEnd == null ? new StructElementRelease() : (StructElementRelease)atts.releaseEnd };
        }
        internal virtual string GetElementKind() { return StringResources.LookupString(17038); }
        internal virtual string GetSecondaryKind() { return StringResources.LookupString(17025); }

        /// <summary>
        /// Scales the plane origin by dist: 1 keeps the true origin, and 0 moves it to the world
        /// origin so that only rotation remains. BuildMesh uses the result to place a mesh built in
        /// local coordinates onto the element. An invalid plane gives the identity transform.
        /// </summary>
        internal Transform GetOrientationTransform(double dist)
        {
            Plane sysTransform = OrientationPlane();
            sysTransform.Origin = dist * sysTransform.Origin;
            if (sysTransform.IsValid)
                return Transform.ChangeBasis(sysTransform, Plane.WorldXY);
            return Transform.Identity;
        }
        /// <summary>
        /// Order matters here. The reference plane is built after startOffsetVector has been
        /// cleared, and the rotated plane is built after startOffset has been set to pt minus the
        /// curve start, because OrientationPlane reads that field. The vector is then cleared
        /// again. The angle between the two planes' axes is converted from radians to degrees, and
        /// angle is added to it, with NaN counting as 0. For example, 90 plus 15 gives 105. The
        /// result is stored in RotationAngleValue and returned. Without an effective curve, the
        /// method returns 0.
        /// </summary>
        internal double ComputeRotationAngle(Point3d pt, double angle)
        {
            orientNode = 0;
            RotationAngleValue = 0;
            startOffsetVector = Vector3d.Unset;
            Plane sysTransform = OrientationPlane();
            Curve crv = EffectiveCurve;
            if (crv == null)
                return 0;
            startOffset = pt - crv.PointAtStart;
            Plane rotTransform = OrientationPlane();
            startOffsetVector = Vector3d.Unset;
            double a = BasicOpenNurbs.calcAngleBetweenVectors(rotTransform.XAxis, sysTransform.YAxis, rotTransform.YAxis) * 180 / Math.PI;
            RotationAngle = 0;
            RotationAngleValue = a + (double.IsNaN(angle) ? 0 : angle);
            return RotationAngleValue;
        }
        /// <summary>
        /// EffectiveCurve returns a duplicate or a new line, so converting it to CAD coordinates
        /// leaves the stored axis untouched. The label point lies along the start-to-end chord at
        /// 30% of the arc length: a straight element 10 units long gives a point 3 units from the
        /// start. On a curved element, this point can lie off the curve.
        /// </summary>
        internal Point3d GetLabelPoint()
        {
            if (IsCurve())
            {
                Curve crv = EffectiveCurve;
                if (crv == null)
                    return new Point3d();
                crv.Transform(ZenviNia.SolviFen.SolviFen.mXformToCAD);
                Vector3d vec = crv.PointAtEnd - crv.PointAtStart;
                vec.Unitize();
                double dist = crv.GetLength();
                vec *= dist * 0.3;
                return crv.PointAtStart + vec;
            }
            return Point3d.Unset;
        }
        /// <summary>
        /// An invalid vec keeps angle as given and succeeds. For an area, the angle is measured
        /// from the plane axes to vec, and angle is added to it. For a curve, the method delegates
        /// to ComputeRotationAngle with a point one unit from the start along vec. Volumes, and
        /// curves without an effective curve, return false.
        /// </summary>
        internal bool TrySetRotation(Vector3d vec, double angle)
        {
            RotationAngleValue = angle;
            if (!vec.IsValid)
                return true;
            Plane sysTransform = OrientationPlane();
            vec.Unitize();
            if (IsArea())
            {
                RotationAngleValue = BasicOpenNurbs.calcAngleBetweenVectors(sysTransform.ZAxis, sysTransform.XAxis, vec) * 180 / Math.PI + angle;
                return true;
            }
            if (IsCurve())
            {
                Curve crv = EffectiveCurve;
                if (crv == null)
                    return false;
                ComputeRotationAngle(crv.PointAtStart + vec, angle);
                return true;
            }
            return false;
        }
        internal Plane GetUnsetPlane(bool checkParallel)
        {
            Plane rc = Plane.Unset;
            return rc;
        }
        internal Plane GetUnsetPlaneDefault()
        {
            Plane rc = Plane.Unset;
            return rc;
        }
        /// <summary>
        /// Builds a plane at parameter t, aimed along the tangent, with pt as the projection point.
        /// </summary>
        internal Plane GetPlaneAtParameter(double t, Point3d pt, Curve crv)
        {
            Vector3d vec = crv.TangentAt(t);
            Point3d pt2 = crv.PointAt(t);
            return BuildOrientationPlane(pt2, pt2 + vec, pt);
        }
        /// <summary>
        /// Every orientation setting of the element goes to CurveConverter.dbm. The plane it
        /// returns is the single source used by OrientationPlane and GetPlaneAtParameter.
        /// </summary>
        internal Plane BuildOrientationPlane(Point3d origin, Point3d pt, Point3d projPt)
        {
            return CurveConverter.dbm(origin, pt, projPt, startOffsetVector, RotationAngleValue, mVerticalDirection, mDefaultDirectionWhenVertical, mOrientionAxisWhenVertical, mDefaultDirectionWhenNonVertical, mOrientationAxisWhenNonVertical, car);
        }
        /// <summary>
        /// The origin is the start of the effective curve. The direction point lies one unit along
        /// the start tangent, since TangentAt returns a unit vector. The projection point comes
        /// from startOffsetVector when that is valid and is Unset otherwise. Without a curve, the
        /// method returns Plane.Unset.
        /// </summary>
        public virtual Plane OrientationPlane()
        {
            Point3d pt = Point3d.Unset;
            Point3d zPt = Point3d.Unset;
            Curve crv = EffectiveCurve;
            if (crv == null)
                return Plane.Unset;
            Point3d start = crv.PointAtStart;
            pt = start + crv.TangentAt(crv.Domain.Min);
            zPt = startOffsetVector.IsValid ? start + startOffsetVector : Point3d.Unset;
            return BuildOrientationPlane(start, pt, zPt);
        }

        /// <summary>
        /// With an axis curve, this is the chord between its ends, with no offsets applied.
        /// Otherwise the start and end points are shifted by the offsets in localAxes.
        /// </summary>
        internal Line GetOffsetLine()
        {
            if (mAxisCurve != null)
                return new Line(mAxisCurve.PointAtStart, mAxisCurve.PointAtEnd);
            if (IsArea() || IsVolume())
                return Line.Unset;
            Point3d pt1, pt2;
            if (startPoint.IsValid)
            {
                pt1 = startPoint;
                if (!endPoint.IsValid)
                    return Line.Unset;
                pt2 = endPoint;
            }
            else
                return Line.Unset;
            Point3d p1 = pt1;
            Point3d p2 = pt2;
            if (localAxes != null)
            {
                // When isEnabled is true, offsets are global vectors. When it is false, each
                // offset is expressed in the orientation plane, so p = pt + ox*X + oy*Y + oz*Z.
                // For example, (0,0,0.2) moves the end 0.2 along the plane's Z axis.
                if (isEnabled)
                {
                    Vector3d vec = localAxes[0];
                    if (vec != Vector3d.Unset)
                        p1 = pt1 + vec;
                    if (localAxes.GetUpperBound(0) > 0)
                    {
                        vec = localAxes[1];
                        if (vec != Vector3d.Unset)
                            p2 = pt2 + vec;
                    }
                }
                else
                {
                    Plane orientation = OrientationPlane();
                    Vector3d offset = localAxes[0];
                    if (offset != Vector3d.Unset)
                        p1 = pt1 + offset.X * orientation.XAxis + offset.Y * orientation.YAxis + offset.Z * orientation.ZAxis;
                    if (localAxes.GetUpperBound(0) > 0)
                    {
                        offset = localAxes[1];
                        if (offset != Vector3d.Unset)
                            p2 = pt2 + offset.X * orientation.XAxis + offset.Y * orientation.YAxis + offset.Z * orientation.ZAxis;
                    }
                }
            }
            return new Line(p1, p2);
        }

        internal virtual ZenviNia.Ifc.IfcCardinalPointReference CardinalPoint { get { return cardinalRef; } }

        /// <summary>
        /// Needs a valid orientation transform, a section for propId and an effective curve. The
        /// section is placed using the point one unit along the plane's Z axis and the element's
        /// rotation, and the result is converted to CAD coordinates.
        /// </summary>
        internal Curve GetSectionCurve()
        {
            Transform sysTransform = GetOrientationTransform(1);
            if (!sysTransform.IsValid)
                return null;
            StructPropSec ppt2 = ModelStore.Model.Data.Sections[propId];
            if (ppt2 == null)
                return null;
            Plane orientation = OrientationPlane();
            Curve crv = EffectiveCurve;
            if (crv == null)
                return null;
            Curve rc = ppt2.GetTransformedCurve(crv, orientation.Origin + orientation.ZAxis, RotationAngleValue);
            if (rc != null)
                rc.Transform(ZenviNia.SolviFen.SolviFen.mXformToCAD);
            return rc;
        }

        /// <summary>
        /// Duplicates the result before converting it to CAD coordinates, so the geometry returned
        /// by the worker is not changed.
        /// </summary>
        public Brep GetBrep(bool accurate)
        {
            Brep br = getBrepWorker(accurate);
            if (br == null)
                return null;
            br = br.DuplicateBrep();
            br.Transform(ZenviNia.SolviFen.SolviFen.mXformToCAD);
            return br;
        }

        /// <summary>
        /// Saves the shared section's cap and fillet settings, forces both on for the geometry
        /// call, then writes the saved values back. The rotation passed is 0, whereas BuildMesh
        /// passes RotationAngleValue. The document tolerance is converted into model units with
        /// mScaleFromCAD.
        /// </summary>
        protected virtual Brep getBrepWorker(bool accurate)
        {

            StructPropSec ppt2 = ModelStore.Model.Data.Sections[propId];
            if (ppt2 == null)
                return null;
            Curve crv = EffectiveCurve;
            Plane orientation = OrientationPlane();
            bool cap = ppt2.capEnabled;
            bool fillets = ppt2.Fillets;
            ppt2.capEnabled = true;
            ppt2.Fillets = true;
            GeometryBase gb = ppt2.GetGeometryForCurve(crv, orientation.Origin + orientation.ZAxis, 0, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * ZenviNia.SolviFen.SolviFen.mScaleFromCAD, accurate, CardinalPoint);
            ppt2.Cap = cap;
            ppt2.Fillets = fillets;
            if (gb == null)
                return null;
            if (mSectTransform.IsValid)
                gb.Transform(mSectTransform);
            Brep brp = gb as Brep;
            // Flips an inward-facing solid so that its normals point outward.
            if (brp != null && brp.SolidOrientation == BrepSolidOrientation.Inward)
                brp.Flip();
            return gb as Brep;
        }
        /// <summary>
        /// Any exception, including a null effective curve, is caught and the method returns null.
        /// </summary>
        internal virtual Mesh BuildMesh()
        {
            Mesh rc = null;
            try
            {
                Transform sysTransform = GetOrientationTransform(1);
                if (!sysTransform.IsValid)
                    return null;
                Curve crv = EffectiveCurve;
                StructPropSec ppt2 = ModelStore.Model.Data.Sections[propId];
                if (ppt2 == null)
                    return null;
                Plane orientation = OrientationPlane();
                double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * ZenviNia.SolviFen.SolviFen.mScaleFromCAD;
                // A curved axis is swept without caps or fillets. The resulting brep is meshed
                // coarsely with a relative tolerance of 0.2, and all the pieces are appended into
                // the first mesh.
                if (!crv.IsLinear(tol))
                {
                    bool cap2 = ppt2.capEnabled;
                    bool fillets2 = ppt2.Fillets;
                    ppt2.capEnabled = false;
                    ppt2.Fillets = false;
                    GeometryBase gb = ppt2.GetGeometryForCurve(crv, orientation.Origin + orientation.ZAxis, RotationAngleValue, tol, false, CardinalPoint);
                    ppt2.Cap = cap2;
                    ppt2.Fillets = fillets2;
                    if (gb == null)
                        return null;
                    if (mSectTransform.IsValid)
                        gb.Transform(mSectTransform);
                    if (gb is Mesh)
                        return (Mesh)gb;
                    Brep brp = gb as Brep;
                    if (brp != null)
                    {
                        MeshingParameters mp = MeshingParameters.Coarse;
                        mp.RelativeTolerance = 0.2;
                        Mesh[] mshs = Mesh.CreateFromBrep(brp, mp);
                        if (mshs != null && mshs.Length > 0)
                        {
                            Mesh rc1 = mshs[0];
                            for (int i = 1; i < mshs.Length; i++)
                                rc1.Append(mshs[i]);
                            return rc1;
                        }
                    }
                    return null;
                }
                // For a straight axis, the section mesh is stretched along world X by the curve
                // length and then placed with the orientation transform. A mesh one unit long in X
                // becomes 4 units long for an element of length 4.
                Mesh rc2 = ppt2.GetMesh(CardinalPoint);
                if (rc2 == null)
                    return null;
                if (mSectTransform.IsValid)
                    rc2.Transform(mSectTransform);
                double length = crv.GetLength();
                Transform t = Transform.Scale(Plane.WorldXY, length, 1, 1);
                rc2.Transform(t);
                rc2.Transform(sysTransform);

                return rc2;
            }
            catch (Exception)
            {
            }
            return rc;
        }

        #region Properties
        /// <summary>
        /// With an axis curve, a duplicate is returned. If that duplicate is straight within 1e-5,
        /// it is replaced by a line between its ends shifted by localAxes[0] and localAxes[1], with
        /// invalid vectors counting as zero. A curved axis is returned without offsets. Without an
        /// axis curve, areas and volumes give null, and curves need both points. For example,
        /// points (0,0,0) and (5,0,0) with offsets (0,0,1) at both ends give the line
        /// (0,0,1)-(5,0,1).
        /// </summary>
        internal virtual Curve EffectiveCurve
        {
            get
            {
                if (mAxisCurve != null)
                {
                    Curve rc = mAxisCurve.DuplicateCurve();
                    if (rc != null && rc.IsLinear(1e-5))
                    {
                        if (localAxes != null)
                        {
                            rc = new LineCurve(rc.PointAtStart + (localAxes[0].IsValid ? localAxes[0] : Vector3d.Zero), rc.PointAtEnd + (localAxes[1].IsValid ? localAxes[1] : Vector3d.Zero));
                        }
                    }
                    return rc;
                }

                if (IsArea() || IsVolume())
                    return null;
                Point3d pt1, pt2;
                if (startPoint.IsValid)
                {
                    pt1 = startPoint;
                    if (endPoint == Point3d.Unset)
                        return null;
                    pt2 = endPoint;
                }
                else
                    return null;

                Point3d p1 = pt1;
                Point3d p2 = pt2;
                if (localAxes != null)
                {
                    Vector3d vec = Vector3d.Unset;
                    Vector3d offset2 = Vector3d.Unset;
                    vec = localAxes[0];
                    if (localAxes.GetUpperBound(0) > 0)
                        offset2 = localAxes[1];
                    if (vec != Vector3d.Unset)
                        p1 = pt1 + vec;
                    if (offset2 != Vector3d.Unset)
                        p2 = pt2 + offset2;
                }
                return new LineCurve(new Line(p1, p2));
            }
        }
        #endregion

        /// <summary>
        /// True when the object attributes carry a non-empty user string under the
        /// ModelDefaults.DefaultPath key.
        /// </summary>
        internal static bool HasUserFlag(ObjectAttributes att)
        {
            string str = att.GetUserString(ModelDefaults.DefaultPath);
            return str != null && str != string.Empty;
        }
        /// <summary>
        /// Reads the same user string from the document object that has this element's Guid. The
        /// second and third split parts give an inclusive id range with the element's own ID
        /// removed: parts 3 and 6 with ID 5 give {3,4,6}. Returns null when the object is missing
        /// or there are fewer than three parts, and an empty list when there is no user string.
        /// </summary>
        internal List<int> GetNodeIdsInRange()
        {
            List<int> elems = new List<int>();
            RhinoObject obj = RhinoDoc.ActiveDoc.Objects.Find(Guid);
            if (obj == null)
                return null;
            string str = obj.Attributes.GetUserString(ModelDefaults.DefaultPath);
            if (str != null && str != string.Empty)
            {
                string[] subs = str.Split(StringResources.LookupString(17085).ToCharArray());
                if (subs.Length < 3)
                    return null;
                int n1 = int.Parse(subs[1]);
                int n2 = int.Parse(subs[2]);
                for (int i = n1; i <= n2; i++)
                    if (i != ID)
                        elems.Add(i);
            }
            return elems;
        }

        /// <summary>
        /// Pushes each side outward by twice the box's extent, so the result is five times the size
        /// on each axis. For example, 0..1 becomes -2..3. An axis with zero extent stays flat.
        /// </summary>
        internal BoundingBox GetExpandedBoundingBox(Brep brep)
        {
            BoundingBox bb0 = brep.GetBoundingBox(false);
            Point3d pt = bb0.Max; 
            double x = pt.X - bb0.Min.X, y = pt.Y - bb0.Min.Y, z = pt.Z - bb0.Min.Z;
            Vector3d vec = new Vector3d(x * 2, y * 2, z * 2);
            return new BoundingBox(bb0.Min - vec, bb0.Max + vec);
        }
        /// <summary>
        /// Uses Name when it is set; otherwise combines the element kind, a separator resource and
        /// the ID.
        /// </summary>
        public override string genName()
        {
            return string.IsNullOrEmpty(Name) ? GetElementKind() + StringResources.LookupString(17063) + ID.ToString() : Name;
        }
        internal bool IsProtected()
        {
            return false;
        }
        /// <summary>
        /// Deletion is delegated to the base class's parameterless deleteObj.
        /// </summary>
        public override bool deleteObj(bool removeHigher)
        {
            if (removeHigher) 
                IsProtected();
            return base.deleteObj();
        }

        /// <summary>
        /// Settings used when creating finite elements, applied to each element through ApplyTo.
        /// </summary>
        public class StructFiniteElemAtts : StructObj.StructAtts
        {
            internal StructElementRelease[] releases;
            internal Vector3d[] offsets;
            public double mCoincTol;
            public double mAngle;
            public int mLowNodeID = 1;
            internal bool quadraticElems = false;
            public StructFiniteElemAtts()
            {
            }
            public StructFiniteElemAtts(int lowID, string name, int group, System.Drawing.Color col, bool dummy, int lowNodeID, StructElementRelease[] releases, Vector3d[] offsets, double coincTol, double angle)
                : base(lowID, name, group, col, dummy)
            {
                mLowNodeID = lowNodeID;
                this.releases = releases;
                this.offsets = offsets;
                mCoincTol = coincTol;
                mAngle = angle;
            }
            public StructFiniteElemAtts(int lowID, string name, int group, System.Drawing.Color col, bool dummy, int lowNodeID, StructElementRelease[] releases, Vector3d[] offsets, double coincTol, double angle, bool quadraticElems)
                : base(lowID, name, group, col, dummy)
            {
                mLowNodeID = lowNodeID;
                this.releases = releases;
                this.offsets = offsets;
                mCoincTol = coincTol;
                mAngle = angle;
                this.quadraticElems = quadraticElems;
            }
            /// <summary>
            /// Resizes localAxes to the element's offsetCount, filling it from offsets and padding
            /// with Vector3d.Zero. An offsetCount of 0 gives an empty array. The releases array is
            /// assigned by reference, so every element it is applied to shares the same array.
            /// Color and Name are always overwritten.
            /// </summary>
            internal void ApplyTo(StructElem elem)
            {
                if (offsets != null)
                {
                    elem.localAxes = new Vector3d[elem.offsetCount];
                    for (int i = 0; i < elem.offsetCount; i++)
                        elem.localAxes[i] = i >= offsets.Length ? Vector3d.Zero : offsets[i];
                }
                if (releases != null)
                    elem.releases = releases;
                elem.Color = mColor;
                elem.Name = Name;
            }
        }
        /// <summary>
        /// Per-end releases and offsets for curve elements, read by StructElem.setAtts.
        /// GlobalOffset defaults to true.
        /// </summary>
        public class StructCurveElemAtts : StructObj.StructAtts
        {
            public int mLowNodeID = 1;
            public bool GlobalOffset { get { return globalOffset;  } set { globalOffset = value; } }
            internal StructElementRelease releaseStart = new StructElementRelease();
            internal StructElementRelease releaseEnd = new StructElementRelease();
            internal Vector3d offsetStart = Vector3d.Zero;
            internal Vector3d offsetEnd = Vector3d.Zero;
            private bool globalOffset = true;
            internal double coincTolerance = 0;
            /// <summary>
            /// Copy constructor. The release objects are shared with the source rather than
            /// duplicated, so changing one affects both.
            /// </summary>
            public StructCurveElemAtts(StructCurveElemAtts atts)
                : base(atts)
            {
                releaseStart = atts.releaseStart;
                releaseEnd = atts.releaseEnd;
                offsetStart = atts.offsetStart;
                offsetEnd = atts.offsetEnd;
                GlobalOffset = atts.GlobalOffset;
                mLowNodeID = atts.mLowNodeID;
                coincTolerance = atts.coincTolerance;
            }
            public StructCurveElemAtts()
            {
            }
            public StructCurveElemAtts(int lowID, string name, System.Drawing.Color col, bool dummy, int lowNodeID, StructElementRelease rA, StructElementRelease rB, Vector3d offA, Vector3d offB, double coincTol)
                : base(lowID, name, 0, col, dummy)
            {
                mLowNodeID = lowNodeID;
                releaseStart = rA;
                releaseEnd = rB;
                offsetStart = offA;
                offsetEnd = offB;
                coincTolerance = coincTol;
            }
        }
        /// <summary>
        /// Holds a label with parallel key and value lists, which stay null until assigned.
        /// </summary>
        internal class ElemLabelSet
        {
            internal string label;
            internal List<string> keys;
            internal List<string> values;
            internal ElemLabelSet(string s)
            {
                label = s;
            }
        }
        /// <summary>
        /// Holds an index with two parallel lists of doubles, both starting empty.
        /// </summary>
        internal class ElemValueSet
        {
            internal int index;
            internal List<double> firstValues = new List<double>();
            internal List<double> secondValues = new List<double>();
            internal ElemValueSet(int a)
            {
                index = a;
            }
        }
    }
}
