using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Rhino.Geometry;
using ZenviNia.Ifc;
using ZenviNia.SectionCatalogue;

namespace ZenviNia.Structure.Props
{
    /// <summary>
    /// The properties of a member section, in SI units: area, second moments, torsion constant and
    /// shear areas, and the outline of the section. Sections lie in the world YZ plane: Y is the
    /// width (left to right) and Z the height, and a member runs along X. Subclasses describe the
    /// shape by their dimensions; the base class alone holds explicit values with no shape.
    /// </summary>
    [Serializable]
    public class StructBaseProperties
    {
        public string Title = "";
        /// <summary>
        /// Area, shear areas along Y and Z, second moments about Y (∫z² dA) and Z (∫y² dA) through
        /// the centroid, and the torsion constant.
        /// </summary>
        public double A, Asy, Asz, Iyy, Izz, It;
        public bool mIsCatalogue, mIsExplicit;
        public GeomXsect mGeom;

        internal static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        internal const string EXPLICIT = "EXP";

        public StructBaseProperties() { }

        /// <summary>
        /// Explicit properties with no shape: I1 about Y, I2 about Z, As1 along Y, As2 along Z.
        /// </summary>
        public StructBaseProperties(string name, double A, double I1, double I2, double J, double As1, double As2)
        {
            Title = name ?? "";
            this.A = A;
            Iyy = I1;
            Izz = I2;
            It = J;
            Asy = As1;
            Asz = As2;
            mIsExplicit = true;
        }

        /// <summary>
        /// A copy with its own geometry cache, so that changing the copy leaves the source (such
        /// as a catalogue entry) alone.
        /// </summary>
        internal StructBaseProperties Copy()
        {
            StructBaseProperties copy = (StructBaseProperties)MemberwiseClone();
            copy.mGeom = null;
            return copy;
        }

        /// <summary>
        /// The loops of the shape, outer boundaries first; none for explicit properties.
        /// </summary>
        internal virtual List<SectionLoop> buildLoops() { return new List<SectionLoop>(); }

        /// <summary>
        /// The shape keyword and dimensions (in metres) of the canonical text; null for a section
        /// without a parametric shape.
        /// </summary>
        internal virtual string shapeKeyword() { return null; }
        internal virtual double[] shapeDimensions() { return null; }

        /// <summary>
        /// The canonical text: the catalogue title for a catalogue section, "EXP A*Iyy*Izz*J*Asy*Asz"
        /// (SI) for explicit values, else the shape keyword and its dimensions in millimetres,
        /// e.g. "I 300*150*7.1*10.7*15". Parse reads it back.
        /// </summary>
        public override string ToString()
        {
            if (mIsCatalogue && !string.IsNullOrEmpty(Title))
                return Title;
            if (mIsExplicit)
                return EXPLICIT + " " + string.Join("*", new[] { A, Iyy, Izz, It, Asy, Asz }.Select(v => v.ToString("R", Inv)));
            string key = shapeKeyword();
            double[] dims = shapeDimensions();
            if (key == null || dims == null)
                return Title;
            return key + " " + string.Join("*", dims.Select(v => FormatMm(v)));
        }

        internal static string FormatMm(double metres)
        {
            return Math.Round(metres * 1000.0, 6).ToString("0.######", Inv);
        }

        #region Parsing
        /// <summary>
        /// Reads a section definition: a catalogue title (e.g. "310UB40.4", "HEA300"), the canonical
        /// text of ToString, or a parametric name in millimetres ("PL10*200", "RHS200*100*6",
        /// "SHS100*5", "CHS168.3*7.1", "D20", "L100*100*10"). "CAPTION=", "O.D." and a leading
        /// numeric kind ("1 ") are ignored. Returns null when the text is not understood.
        /// </summary>
        public static StructBaseProperties Parse(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return null;
            string s = str.Trim();
            if (s.StartsWith("CAPTION=", StringComparison.OrdinalIgnoreCase))
                s = s.Substring(8);
            s = s.Replace("O.D.", "").Trim();
            if (s.Length > 2 && char.IsDigit(s[0]) && s[1] == ' ')
                s = s.Substring(2).Trim();
            if (s == "")
                return null;
            var candidates = new List<string> { s };
            int space = s.IndexOf(' ');
            if (space > 0)
                candidates.Add(s.Substring(space + 1).Trim());
            foreach (string c in candidates)
            {
                StructBaseProperties sbp = FindInCatalogue(c, StructCatalogueCollection.Region.All);
                if (sbp != null)
                    return sbp;
            }
            foreach (string c in candidates)
            {
                StructBaseProperties sbp = ParseText(c);
                if (sbp != null)
                {
                    if (sbp.Title == "")
                        sbp.Title = str.Trim();
                    return sbp;
                }
            }
            return null;
        }

        /// <summary>
        /// A copy of the catalogue section whose title matches, ignoring case, spaces and the
        /// choice of '*' or 'X' between dimensions.
        /// </summary>
        internal static StructBaseProperties FindInCatalogue(string title, StructCatalogueCollection.Region region)
        {
            string key = NormaliseTitle(title);
            foreach (StructBaseProperties sbp in CatalogueSections(region))
                if (NormaliseTitle(sbp.Title) == key)
                    return sbp.Copy();
            return null;
        }

        internal static string NormaliseTitle(string title)
        {
            return (title ?? "").ToUpperInvariant().Replace(" ", "").Replace('*', 'X');
        }

        internal static IEnumerable<StructBaseProperties> CatalogueSections(StructCatalogueCollection.Region region)
        {
            if (region == StructCatalogueCollection.Region.None)
                yield break;
            foreach (KeyValuePair<string, StructRegCollection> reg in StructureModel.mCatalogue.Registers)
            {
                if (region != StructCatalogueCollection.Region.All && string.Compare(reg.Key, region.ToString(), true) != 0)
                    continue;
                foreach (StructPropCollection col in reg.Value.profileList.Values)
                    foreach (StructBaseProperties sbp in col.mSectLib.Values)
                        yield return sbp;
            }
        }

        /// <summary>
        /// Parses keyword text: the keyword is the leading letters, the rest are numbers.
        /// </summary>
        internal static StructBaseProperties ParseText(string s)
        {
            int i = 0;
            while (i < s.Length && char.IsLetter(s[i]))
                i++;
            if (i == 0)
                return null;
            string key = s.Substring(0, i).ToUpperInvariant();
            string rest = s.Substring(i).Trim();
            if (key == EXPLICIT)
            {
                double[] v = ParseNumbers(rest, new[] { '*', ' ' });
                if (v == null || v.Length != 6)
                    return null;
                return new StructBaseProperties("", v[0], v[1], v[2], v[3], v[4], v[5]);
            }
            if (key == StructGeomProperties.GEO || key == StructPoly.POLY)
                return StructGeomProperties.ParseLoops(key, rest);
            double[] mm = ParseNumbers(rest, new[] { '*', 'x', 'X', '/', ' ' });
            if (mm == null || mm.Length == 0)
                return null;
            return CreateShape(key, mm.Select(x => x / 1000.0).ToArray());
        }

        internal static double[] ParseNumbers(string text, char[] separators)
        {
            string[] parts = text.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            var values = new double[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                if (!double.TryParse(parts[i], NumberStyles.Float, Inv, out values[i]))
                    return null;
            return values;
        }

        /// <summary>
        /// A parametric shape from a keyword and its dimensions in metres; null when the keyword or
        /// the number of dimensions is not known, or a dimension is not positive where it must be.
        /// </summary>
        internal static StructBaseProperties CreateShape(string key, double[] d)
        {
            int n = d.Length;
            if (d.Any(x => x < 0 || double.IsNaN(x) || double.IsInfinity(x)))
                return null;
            switch (key)
            {
                case StructIProperties.KEY:
                case "HI":
                    if (n == 5) return new StructIProperties("", d[0], d[1], d[2], d[3], d[4]);
                    if (n == 4) return new StructIProperties("", d[0], d[1], d[2], d[3], 0);
                    break;
                case StructRHSProperties.KEY:
                case "HSS":
                case "TUBE":
                    if (n == 6) return new StructRHSProperties("", d[0], d[1], d[2], d[3], d[4], d[5]);
                    if (n == 3) return new StructRHSProperties("", d[0], d[1], d[2], d[2], 2 * d[2], d[2]);
                    if (n == 2) return new StructRHSProperties("", d[0], d[0], d[1], d[1], 2 * d[1], d[1]);
                    break;
                case "SHS":
                    if (n == 2) return new StructRHSProperties("", d[0], d[0], d[1], d[1], 2 * d[1], d[1]);
                    if (n == 3) return new StructRHSProperties("", d[0], d[1], d[2], d[2], 2 * d[2], d[2]);
                    break;
                case StructRectProperties.KEY:
                    if (n == 2) return new StructRectProperties("", d[0], d[1]);
                    break;
                case "PL":
                case "FL":
                case "FPL":
                case "BL":
                    // Thickness first, then width: the plate stands on its width.
                    if (n == 2) return new StructRectProperties("", d[1], d[0]);
                    break;
                case StructAngleProperties.KEY:
                    if (n == 6) return new StructAngleProperties("", d[0], d[1], d[2], d[3], d[4], d[5]);
                    if (n == 3) return new StructAngleProperties("", d[0], d[1], d[2], d[2], 0, 0);
                    if (n == 2) return new StructAngleProperties("", d[0], d[0], d[1], d[1], 0, 0);
                    break;
                case StructAngleDoubleProperties.KEY:
                    if (n == 7) return new StructAngleDoubleProperties(new StructAngleProperties("", d[0], d[1], d[2], d[3], d[4], d[5]), d[6]);
                    break;
                case StructCProperties.KEY:
                    if (n == 5) return new StructCProperties("", d[0], d[1], d[2], d[3], d[4]);
                    break;
                case StructChannelProperties.KEY:
                case "PFC":
                    if (n == 6) return new StructChannelProperties("", d[0], d[1], d[2], d[3], d[4], d[5]);
                    if (n == 4) return new StructChannelProperties("", d[0], d[1], d[2], d[3], 0, 0);
                    break;
                case StructChannelDoubleProperties.KEY:
                    if (n == 7) return new StructChannelDoubleProperties(new StructChannelProperties("", d[0], d[1], d[2], d[3], d[4], d[5]), d[6]);
                    break;
                case StructCHSProperties.KEY:
                case "PIPE":
                case "PD":
                case "O":
                    if (n == 2 && d[1] * 2 <= d[0]) return new StructCHSProperties("", d[0], d[1]);
                    break;
                case StructCircProperties.KEY:
                case "D":
                case "RD":
                    if (n == 1) return new StructCircProperties("", d[0]);
                    break;
                case StructTapIProperties.KEY:
                    if (n == 7) return new StructTapIProperties("", d[0], d[1], d[2], d[3], d[4], d[5], d[6]);
                    break;
                case StructTapTeeProperties.KEY:
                    if (n == 5) return new StructTapTeeProperties("", d[0], d[1], d[2], d[3], d[4]);
                    break;
                case StructWeldedBox.KEY:
                    if (n == 4) return new StructWeldedBox("", d[0], d[1], d[2], d[3]);
                    break;
            }
            return null;
        }
        #endregion

        #region Area properties
        /// <summary>
        /// Computes A, Iyy, Izz and the centroid from the outline (fillets included), then the
        /// torsion constant and shear areas of the shape. Explicit values are left as they are.
        /// </summary>
        internal virtual void computeAttributes()
        {
            if (mIsExplicit)
                return;
            if (mGeom == null)
                genGeomXSect(false, 0.0001);
            if (mGeom == null)
                return;
            A = mGeom.mArea;
            Iyy = mGeom.mIyy;
            Izz = mGeom.mIzz;
            It = computeTorsion();
            computeShearAreas();
        }

        /// <summary>
        /// The torsion constant. The general form is Saint-Venant's estimate A⁴/(4π²Ip) for a solid
        /// outline; shapes override it with their thin-walled or exact values.
        /// </summary>
        internal virtual double computeTorsion()
        {
            double ip = Iyy + Izz;
            if (ip <= 0)
                return 0;
            return Math.Pow(A, 4) / (4 * Math.PI * Math.PI * ip);
        }

        internal virtual void computeShearAreas()
        {
            Asy = Asz = 5.0 / 6.0 * A;
        }

        /// <summary>
        /// Builds the section outline and its area properties when not built yet, or again when
        /// rebuild is set. A section with no shape gets no outline.
        /// </summary>
        internal void genGeomXSect(bool rebuild, double tolerance)
        {
            if (mGeom != null && !rebuild)
                return;
            List<SectionLoop> loops = buildLoops();
            if (loops == null || loops.Count == 0)
            {
                mGeom = null;
                return;
            }
            mGeom = new GeomXsect(loops, tolerance);
        }

        /// <summary>
        /// Builds the outline and the area properties from the dimensions; each shape constructor
        /// ends with it.
        /// </summary>
        protected void initShape()
        {
            genGeomXSect(true, 0.0001);
            computeAttributes();
        }
        #endregion

        #region Geometry
        /// <summary>
        /// The height of the section (its extent along Z); 0 with no outline.
        /// </summary>
        internal double getDepth()
        {
            genGeomXSect(false, 0.0001);
            return mGeom == null ? 0 : mGeom.mMaxZ - mGeom.mMinZ;
        }

        /// <summary>
        /// The width of the section (its extent along Y); 0 with no outline.
        /// </summary>
        internal double getWidth()
        {
            genGeomXSect(false, 0.0001);
            return mGeom == null ? 0 : mGeom.mMaxY - mGeom.mMinY;
        }

        internal Curve getOuterProfileCurveSI(IfcCardinalPointReference cpr, bool fillets)
        {
            List<Curve> curves = getProfileCurvesSI(cpr, fillets);
            return curves == null || curves.Count == 0 ? null : curves[0];
        }

        internal List<Curve> getProfileCurvesSI(IfcCardinalPointReference cpr, bool fillets)
        {
            return getProfileCurves(cpr, fillets, Vector2d.Zero);
        }

        /// <summary>
        /// The section loops in the YZ plane, in metres, placed by the cardinal point and moved by
        /// xy (X along Y, Y along Z). Outer loops come first.
        /// </summary>
        internal List<Curve> getProfileCurves(IfcCardinalPointReference cpr, bool fillets, Vector2d xy)
        {
            genGeomXSect(false, 0.0001);
            return mGeom == null ? null : mGeom.GetSectCurves(cpr, fillets, xy, false);
        }

        /// <summary>
        /// The section as a planar brep in the YZ plane, holes cut out.
        /// </summary>
        internal Brep GetBrepSect(IfcCardinalPointReference cpr, bool fillets)
        {
            List<Curve> curves = getProfileCurvesSI(cpr, fillets);
            if (curves == null || curves.Count == 0)
                return null;
            Brep[] breps = Brep.CreatePlanarBreps(curves, 1e-6);
            if (breps == null || breps.Length == 0)
                return null;
            if (breps.Length == 1)
                return breps[0];
            Brep joined = new Brep();
            foreach (Brep b in breps)
                joined.Append(b);
            return joined;
        }

        /// <summary>
        /// The section extruded one metre along +X, from X = 0 to X = 1, with end caps when cap is
        /// set. Callers stretch it along X to the member length.
        /// </summary>
        internal Brep GetBrep(IfcCardinalPointReference cpr, bool cap, bool fillets)
        {
            List<Curve> curves = getProfileCurvesSI(cpr, fillets);
            if (curves == null || curves.Count == 0)
                return null;
            var parts = new List<Brep>();
            foreach (Curve c in curves)
            {
                Surface side = Surface.CreateExtrusion(c, Vector3d.XAxis);
                if (side == null)
                    return null;
                parts.Add(side.ToBrep());
            }
            if (cap)
            {
                Brep[] start = Brep.CreatePlanarBreps(curves, 1e-6);
                if (start != null)
                {
                    foreach (Brep b in start)
                    {
                        Brep end = b.DuplicateBrep();
                        end.Transform(Transform.Translation(Vector3d.XAxis));
                        b.Flip();
                        parts.Add(b);
                        parts.Add(end);
                    }
                }
            }
            Brep[] joined = Brep.JoinBreps(parts, 1e-6);
            if (joined == null || joined.Length == 0)
                return null;
            Brep brep = joined[0];
            for (int i = 1; i < joined.Length; i++)
                brep.Append(joined[i]);
            if (brep.IsSolid && brep.SolidOrientation == BrepSolidOrientation.Inward)
                brep.Flip();
            return brep;
        }

        /// <summary>
        /// The one-metre extrusion of GetBrep as a mesh.
        /// </summary>
        internal Mesh getMesh(IfcCardinalPointReference cpr, bool cap, bool fillets)
        {
            Brep brep = GetBrep(cpr, cap, fillets);
            if (brep == null)
                return null;
            Mesh[] meshes = Mesh.CreateFromBrep(brep, MeshingParameters.Coarse);
            if (meshes == null || meshes.Length == 0)
                return null;
            Mesh mesh = new Mesh();
            foreach (Mesh m in meshes)
                mesh.Append(m);
            return mesh;
        }
        #endregion

        #region IFC
        /// <summary>
        /// The section from an IFC profile: a catalogue or parametric section when the profile's
        /// name is one, otherwise the profile's own loops (moved from the profile's XY plane to YZ
        /// and scaled to metres).
        /// </summary>
        internal static StructBaseProperties createFromIfcProfileDef(IfcProfileDef profile)
        {
            if (profile == null)
                return null;
            StructBaseProperties sbp = Parse(profile.Name);
            if (sbp != null)
                return sbp;
            DatabaseIfc db = profile.Database;
            double tol = db == null ? 0.0001 : db.Tolerance;
            double scale = db == null ? 1.0 : db.ScaleSI;
            var curves = new List<Curve>();
            Curve outer = profile.ProfileCurve(true, tol);
            if (outer == null)
                return null;
            curves.Add(outer);
            if (profile is IfcArbitraryProfileDefWithVoids voids)
            {
                foreach (IfcCurve inner in voids.InnerCurves)
                {
                    Curve c = inner.Curve();
                    if (c != null)
                        curves.Add(c);
                }
            }
            Transform toSection = Transform.ChangeBasis(Plane.WorldYZ, Plane.WorldXY) * Transform.Scale(Point3d.Origin, scale);
            foreach (Curve c in curves)
                c.Transform(toSection);
            return new StructUserCurveProperties(profile.Name ?? "", curves);
        }

        /// <summary>
        /// An IFC profile of the section, centred on its bounding box (cardinal point MID), with
        /// lengths divided by scale (the database's SI factor). Returns null without an outline.
        /// </summary>
        internal virtual IfcProfileDef CreateProfileDef(DatabaseIfc db, string name, double scale, List<int> ids)
        {
            List<Curve> curves = getProfileCurvesSI(IfcCardinalPointReference.MID, true);
            if (curves == null || curves.Count == 0)
                return null;
            if (scale <= 0)
                scale = 1;
            Transform toProfile = Transform.Scale(Point3d.Origin, 1.0 / scale) * Transform.ChangeBasis(Plane.WorldXY, Plane.WorldYZ);
            double tol = db.Tolerance;
            var options = new IfcRepresentationItem.ConvertCurveOptions(tol, tol, Math.PI / 180) { favourArcs = true, allowNonCircularArcs = true };
            var bounded = new List<IfcBoundedCurve>();
            foreach (Curve c in curves)
            {
                c.Transform(toProfile);
                IfcBoundedCurve bc = IfcBoundedCurve.convertBoundedCurve(db, c, options, ids);
                if (bc != null)
                    bounded.Add(bc);
            }
            if (bounded.Count == 0)
                return null;
            if (bounded.Count == 1)
                return new IfcArbitraryClosedProfileDef(name, bounded[0]);
            return new IfcArbitraryProfileDefWithVoids(name, bounded[0], bounded.Skip(1).Cast<IfcCurve>().ToList(), ids);
        }
        #endregion

        #region Identification
        /// <summary>
        /// Matches a planar section loop (in metres, in any plane) with the catalogue of the region:
        /// the extents across the direction of its longest straight edge (or the diameter of a
        /// circle) must agree within the tolerance (at least 1 mm), and of those sections the one
        /// whose enclosed area is nearest wins, when within 5%. Returns the catalogue title and a
        /// copy of the section; with no match, an empty title and the loop itself as a section
        /// (centred, its longest edge along Y), or null when the curve is not a closed planar loop.
        /// </summary>
        internal static string IdentifySection(Curve profileSI, double tol, double angTol, StructCatalogueCollection.Region region, out StructBaseProperties sec)
        {
            sec = null;
            if (profileSI == null || !profileSI.IsClosed)
                return "";
            if (tol <= 0)
                tol = 0.0001;
            if (!profileSI.TryGetPlane(out Plane plane, tol))
                return "";
            double dimTol = Math.Max(2 * tol, 0.001);
            if (profileSI.TryGetCircle(out Circle circle, tol))
            {
                double d = circle.Diameter;
                StructBaseProperties best = null;
                double bestGap = double.MaxValue;
                foreach (StructBaseProperties c in CatalogueSections(region))
                {
                    double dc = c is StructCHSProperties chs ? chs.d : c is StructCircProperties circ ? circ.d : double.NaN;
                    if (double.IsNaN(dc) || Math.Abs(dc - d) > dimTol || Math.Abs(dc - d) >= bestGap)
                        continue;
                    best = c;
                    bestGap = Math.Abs(dc - d);
                }
                if (best != null)
                {
                    sec = best.Copy();
                    return best.Title;
                }
                sec = new StructCircProperties("", d);
                return "";
            }

            // The loop in its own plane, turned so that its longest straight edge runs along x.
            List<Point3d> pts = SamplePoints(profileSI, tol);
            Transform toPlane = Transform.ChangeBasis(Plane.WorldXY, plane);
            var xy = new List<Point2d>(pts.Count);
            foreach (Point3d p in pts)
            {
                Point3d q = p;
                q.Transform(toPlane);
                xy.Add(new Point2d(q.X, q.Y));
            }
            double angle = LongestEdgeAngle(xy, tol);
            double cos = Math.Cos(-angle), sin = Math.Sin(-angle);
            for (int i = 0; i < xy.Count; i++)
                xy[i] = new Point2d(cos * xy[i].X - sin * xy[i].Y, sin * xy[i].X + cos * xy[i].Y);
            double minX = xy.Min(p => p.X), maxX = xy.Max(p => p.X), minY = xy.Min(p => p.Y), maxY = xy.Max(p => p.Y);
            double w = maxX - minX, h = maxY - minY;
            double big = Math.Max(w, h), small = Math.Min(w, h);
            double area = Math.Abs(SectionLoop.PolygonMoments(xy).Area);

            StructBaseProperties match = null;
            double bestDiff = double.MaxValue;
            foreach (StructBaseProperties c in CatalogueSections(region))
            {
                c.genGeomXSect(false, tol);
                if (c.mGeom == null)
                    continue;
                SectionLoop outer = c.mGeom.mLoops.FirstOrDefault(l => !l.mIsHole);
                if (outer == null)
                    continue;
                double cw = c.mGeom.mMaxY - c.mGeom.mMinY, ch = c.mGeom.mMaxZ - c.mGeom.mMinZ;
                if (Math.Abs(Math.Max(cw, ch) - big) > dimTol || Math.Abs(Math.Min(cw, ch) - small) > dimTol)
                    continue;
                double ca = Math.Abs(SectionLoop.PolygonMoments(outer.Outline(true)).Area);
                double diff = Math.Abs(ca - area) / Math.Max(ca, 1e-12);
                if (diff < bestDiff)
                {
                    bestDiff = diff;
                    match = c;
                }
            }
            if (match != null && bestDiff < 0.05)
            {
                sec = match.Copy();
                return match.Title;
            }

            Curve crv = profileSI.DuplicateCurve();
            Transform turn = Transform.Rotation(-angle, Vector3d.ZAxis, Point3d.Origin);
            Transform centre = Transform.Translation(new Vector3d(-(minX + maxX) / 2, -(minY + maxY) / 2, 0));
            crv.Transform(Transform.ChangeBasis(Plane.WorldYZ, Plane.WorldXY) * centre * turn * toPlane);
            sec = new StructUserCurveProperties("", new List<Curve> { crv });
            return "";
        }

        /// <summary>
        /// Points along a curve: the corners of straight pieces and 16 steps along each curved one.
        /// </summary>
        internal static List<Point3d> SamplePoints(Curve crv, double tol)
        {
            var pts = new List<Point3d>();
            if (crv.TryGetPolyline(out Polyline pl))
            {
                pts.AddRange(pl);
            }
            else if (crv is PolyCurve pc)
            {
                for (int i = 0; i < pc.SegmentCount; i++)
                {
                    List<Point3d> seg = SamplePoints(pc.SegmentCurve(i), tol);
                    if (pts.Count > 0 && seg.Count > 0 && pts[pts.Count - 1].DistanceTo(seg[0]) <= tol)
                        seg.RemoveAt(0);
                    pts.AddRange(seg);
                }
            }
            else if (crv.IsLinear(tol))
            {
                pts.Add(crv.PointAtStart);
                pts.Add(crv.PointAtEnd);
            }
            else
            {
                int n = crv.IsClosed ? 64 : 16;
                for (int i = 0; i <= n; i++)
                    pts.Add(crv.PointAt(crv.Domain.ParameterAt((double)i / n)));
            }
            if (pts.Count > 1 && pts[0].DistanceTo(pts[pts.Count - 1]) <= tol)
                pts.RemoveAt(pts.Count - 1);
            return pts;
        }

        /// <summary>
        /// The direction angle of the longest run of nearly collinear polygon edges.
        /// </summary>
        static double LongestEdgeAngle(List<Point2d> pts, double tol)
        {
            double best = 0, angle = 0;
            int n = pts.Count;
            for (int i = 0; i < n; i++)
            {
                Point2d a = pts[i], b = pts[(i + 1) % n];
                double len = a.DistanceTo(b);
                if (len > best)
                {
                    best = len;
                    angle = Math.Atan2(b.Y - a.Y, b.X - a.X);
                }
            }
            return angle;
        }
        #endregion
    }

    /// <summary>
    /// One closed loop of a section in the YZ plane (coordinates X = y, Y = z): a polygon whose
    /// corners may be rounded with a fillet radius, a circle, or a free curve. Holes run clockwise,
    /// outer loops anticlockwise.
    /// </summary>
    [Serializable]
    internal class SectionLoop
    {
        internal List<Point2d> mPoints = new List<Point2d>();
        internal List<double> mRadii = new List<double>();
        internal Point2d mCentre;
        internal double mCircleRadius;
        internal Curve mCurve;
        internal bool mIsHole;

        internal SectionLoop(bool hole) { mIsHole = hole; }

        internal static SectionLoop Circle(double y, double z, double r, bool hole)
        {
            return new SectionLoop(hole) { mCentre = new Point2d(y, z), mCircleRadius = r };
        }

        internal static SectionLoop FromCurve(Curve c, bool hole)
        {
            return new SectionLoop(hole) { mCurve = c.DuplicateCurve() };
        }

        internal SectionLoop Add(double y, double z, double r = 0)
        {
            mPoints.Add(new Point2d(y, z));
            mRadii.Add(r);
            return this;
        }

        /// <summary>
        /// The same loop mirrored in the Z axis (y to -y), its order reversed to keep its turning.
        /// </summary>
        internal SectionLoop Mirrored()
        {
            var m = new SectionLoop(mIsHole);
            for (int i = mPoints.Count - 1; i >= 0; i--)
                m.Add(-mPoints[i].X, mPoints[i].Y, mRadii[i]);
            return m;
        }

        internal SectionLoop Moved(double dy, double dz)
        {
            var m = new SectionLoop(mIsHole) { mCentre = new Point2d(mCentre.X + dy, mCentre.Y + dz), mCircleRadius = mCircleRadius };
            for (int i = 0; i < mPoints.Count; i++)
                m.Add(mPoints[i].X + dy, mPoints[i].Y + dz, mRadii[i]);
            if (mCurve != null)
            {
                m.mCurve = mCurve.DuplicateCurve();
                m.mCurve.Transform(Transform.Translation(0, dy, dz));
            }
            return m;
        }

        /// <summary>
        /// A rounded corner at vertex i: where the arc leaves the incoming edge (t1), its middle
        /// (mid) and where it meets the outgoing edge (t2), with the arc centre and the signed
        /// sweep. False for a sharp corner, a radius of 0 or collinear edges.
        /// </summary>
        bool Fillet(int i, out Point2d t1, out Point2d mid, out Point2d t2, out Point2d centre, out double radius)
        {
            int n = mPoints.Count;
            Point2d p = mPoints[i];
            t1 = t2 = mid = centre = p;
            radius = mRadii[i];
            if (radius <= 0)
                return false;
            Point2d a = mPoints[(i + n - 1) % n], b = mPoints[(i + 1) % n];
            Vector2d u1 = a - p, u2 = b - p;
            double l1 = u1.Length, l2 = u2.Length;
            if (l1 < 1e-12 || l2 < 1e-12)
                return false;
            u1 = new Vector2d(u1.X / l1, u1.Y / l1);
            u2 = new Vector2d(u2.X / l2, u2.Y / l2);
            double phi = Math.Acos(Math.Max(-1, Math.Min(1, u1.X * u2.X + u1.Y * u2.Y)));
            if (phi < 1e-6 || Math.PI - phi < 1e-6)
                return false;
            double d = radius / Math.Tan(phi / 2);
            // A fillet never takes more than half of either edge, so neighbouring fillets fit.
            double dMax = 0.5 * Math.Min(l1, l2);
            if (d > dMax)
            {
                d = dMax;
                radius = d * Math.Tan(phi / 2);
            }
            t1 = p + new Vector2d(u1.X * d, u1.Y * d);
            t2 = p + new Vector2d(u2.X * d, u2.Y * d);
            Vector2d w = new Vector2d(u1.X + u2.X, u1.Y + u2.Y);
            double wl = w.Length;
            w = new Vector2d(w.X / wl, w.Y / wl);
            double c = radius / Math.Sin(phi / 2);
            centre = p + new Vector2d(w.X * c, w.Y * c);
            mid = centre - new Vector2d(w.X * radius, w.Y * radius);
            return true;
        }

        static Point3d P3(Point2d p) { return new Point3d(0, p.X, p.Y); }

        /// <summary>
        /// The loop as a polygon, its fillets and circles in short straight steps.
        /// </summary>
        internal List<Point2d> Outline(bool fillets)
        {
            var pts = new List<Point2d>();
            if (mCurve != null)
            {
                foreach (Point3d p in StructBaseProperties.SamplePoints(mCurve, 1e-9))
                    pts.Add(new Point2d(p.Y, p.Z));
                return pts;
            }
            if (mCircleRadius > 0)
            {
                int n = 72;
                for (int i = 0; i < n; i++)
                {
                    double t = 2 * Math.PI * i / n * (mIsHole ? -1 : 1);
                    pts.Add(new Point2d(mCentre.X + mCircleRadius * Math.Cos(t), mCentre.Y + mCircleRadius * Math.Sin(t)));
                }
                return pts;
            }
            for (int i = 0; i < mPoints.Count; i++)
            {
                if (fillets && Fillet(i, out Point2d t1, out Point2d mid, out Point2d t2, out Point2d c, out double r))
                {
                    double a1 = Math.Atan2(t1.Y - c.Y, t1.X - c.X), a2 = Math.Atan2(t2.Y - c.Y, t2.X - c.X);
                    double sweep = a2 - a1;
                    while (sweep > Math.PI) sweep -= 2 * Math.PI;
                    while (sweep < -Math.PI) sweep += 2 * Math.PI;
                    const int steps = 8;
                    for (int k = 0; k <= steps; k++)
                    {
                        double t = a1 + sweep * k / steps;
                        pts.Add(new Point2d(c.X + r * Math.Cos(t), c.Y + r * Math.Sin(t)));
                    }
                }
                else
                {
                    pts.Add(mPoints[i]);
                }
            }
            return pts;
        }

        /// <summary>
        /// The loop as a closed curve in the YZ plane: lines and fillet arcs, a polyline without
        /// fillets, or a circle.
        /// </summary>
        internal Curve ToCurve(bool fillets)
        {
            if (mCurve != null)
                return mCurve.DuplicateCurve();
            if (mCircleRadius > 0)
            {
                Vector3d y = Vector3d.YAxis, z = Vector3d.ZAxis;
                Plane pl = mIsHole ? new Plane(P3(mCentre), z, y) : new Plane(P3(mCentre), y, z);
                return new ArcCurve(new Circle(pl, mCircleRadius));
            }
            int n = mPoints.Count;
            bool anyFillet = false;
            var starts = new Point2d[n];
            var ends = new Point2d[n];
            var mids = new Point2d[n];
            var rounded = new bool[n];
            for (int i = 0; i < n; i++)
            {
                rounded[i] = fillets && Fillet(i, out starts[i], out mids[i], out ends[i], out _, out _);
                if (!rounded[i])
                    starts[i] = ends[i] = mPoints[i];
                anyFillet |= rounded[i];
            }
            if (!anyFillet)
            {
                var pts = mPoints.Select(P3).ToList();
                pts.Add(pts[0]);
                return new PolylineCurve(pts);
            }
            var pc = new PolyCurve();
            for (int k = 1; k <= n; k++)
            {
                int i = k % n, prev = k - 1;
                if (ends[prev].DistanceTo(starts[i]) > 1e-9)
                    pc.Append(new Line(P3(ends[prev]), P3(starts[i])));
                if (rounded[i])
                    pc.Append(new Arc(P3(starts[i]), P3(mids[i]), P3(ends[i])));
            }
            return pc;
        }

        internal struct Moments
        {
            internal double Area, Sy, Sz, Iyy, Izz;
        }

        /// <summary>
        /// Signed area, first moments (∫y dA, ∫z dA) and second moments (∫z² dA, ∫y² dA) about the
        /// origin of a polygon; positive when it runs anticlockwise.
        /// </summary>
        internal static Moments PolygonMoments(List<Point2d> pts)
        {
            var m = new Moments();
            int n = pts.Count;
            for (int i = 0; i < n; i++)
            {
                Point2d a = pts[i], b = pts[(i + 1) % n];
                double c = a.X * b.Y - b.X * a.Y;
                m.Area += c / 2;
                m.Sy += (a.X + b.X) * c / 6;
                m.Sz += (a.Y + b.Y) * c / 6;
                m.Izz += (a.X * a.X + a.X * b.X + b.X * b.X) * c / 12;
                m.Iyy += (a.Y * a.Y + a.Y * b.Y + b.Y * b.Y) * c / 12;
            }
            return m;
        }

        /// <summary>
        /// The moments of the loop with outer loops counted positive and holes negative, whatever
        /// way a free curve runs. Circles are exact.
        /// </summary>
        internal Moments LoopMoments()
        {
            Moments m;
            if (mCircleRadius > 0 && mCurve == null)
            {
                double r = mCircleRadius, a = Math.PI * r * r, y = mCentre.X, z = mCentre.Y;
                double i0 = Math.PI * Math.Pow(r, 4) / 4;
                m = new Moments { Area = a, Sy = a * y, Sz = a * z, Iyy = i0 + a * z * z, Izz = i0 + a * y * y };
            }
            else
            {
                m = PolygonMoments(Outline(true));
                if (m.Area < 0)
                    m = new Moments { Area = -m.Area, Sy = -m.Sy, Sz = -m.Sz, Iyy = -m.Iyy, Izz = -m.Izz };
            }
            if (mIsHole)
                m = new Moments { Area = -m.Area, Sy = -m.Sy, Sz = -m.Sz, Iyy = -m.Iyy, Izz = -m.Izz };
            return m;
        }
    }

    /// <summary>
    /// The outline of a section: its loops, bounding box and area properties, in metres in the YZ
    /// plane.
    /// </summary>
    [Serializable]
    public class GeomXsect
    {
        internal List<SectionLoop> mLoops;
        internal double mMinY, mMaxY, mMinZ, mMaxZ;
        internal double mCy, mCz;
        internal double mArea, mIyy, mIzz;
        internal double mTolerance;

        internal GeomXsect(List<SectionLoop> loops, double tolerance)
        {
            mLoops = loops;
            mTolerance = tolerance;
            mMinY = mMinZ = double.MaxValue;
            mMaxY = mMaxZ = double.MinValue;
            double area = 0, sy = 0, sz = 0, iyy = 0, izz = 0;
            foreach (SectionLoop loop in loops)
            {
                foreach (Point2d p in loop.Outline(true))
                {
                    mMinY = Math.Min(mMinY, p.X);
                    mMaxY = Math.Max(mMaxY, p.X);
                    mMinZ = Math.Min(mMinZ, p.Y);
                    mMaxZ = Math.Max(mMaxZ, p.Y);
                }
                SectionLoop.Moments m = loop.LoopMoments();
                area += m.Area;
                sy += m.Sy;
                sz += m.Sz;
                iyy += m.Iyy;
                izz += m.Izz;
            }
            mArea = area;
            mCy = area != 0 ? sy / area : (mMinY + mMaxY) / 2;
            mCz = area != 0 ? sz / area : (mMinZ + mMaxZ) / 2;
            mIyy = iyy - area * mCz * mCz;
            mIzz = izz - area * mCy * mCy;
        }

        /// <summary>
        /// The point of the section that is put on the member axis for a cardinal point. DEFAULT
        /// keeps the section where it is defined.
        /// </summary>
        internal Point2d CardinalPoint(IfcCardinalPointReference cpr)
        {
            double l = mMinY, m = (mMinY + mMaxY) / 2, r = mMaxY;
            double b = mMinZ, c = (mMinZ + mMaxZ) / 2, t = mMaxZ;
            switch (cpr)
            {
                case IfcCardinalPointReference.BOTLEFT: return new Point2d(l, b);
                case IfcCardinalPointReference.BOTMID: return new Point2d(m, b);
                case IfcCardinalPointReference.BOTRIGHT: return new Point2d(r, b);
                case IfcCardinalPointReference.MIDLEFT: return new Point2d(l, c);
                case IfcCardinalPointReference.MID: return new Point2d(m, c);
                case IfcCardinalPointReference.MIDRIGHT: return new Point2d(r, c);
                case IfcCardinalPointReference.TOPLEFT: return new Point2d(l, t);
                case IfcCardinalPointReference.TOPMID: return new Point2d(m, t);
                case IfcCardinalPointReference.TOPRIGHT: return new Point2d(r, t);
                case IfcCardinalPointReference.CENTROID: return new Point2d(mCy, mCz);
                default: return Point2d.Origin;
            }
        }

        /// <summary>
        /// New curves of the loops (outer loops first), the cardinal point moved onto the origin,
        /// then moved by xy (X along Y, Y along Z); in model units whatever scale is, as the paths
        /// they are swept along are.
        /// </summary>
        public List<Curve> GetSectCurves(IfcCardinalPointReference cpr, bool fillets, Vector2d xy, bool scale)
        {
            Point2d cp = CardinalPoint(cpr);
            double dy = -cp.X, dz = -cp.Y;
            if (xy.IsValid)
            {
                dy += xy.X;
                dz += xy.Y;
            }
            Transform xform = Transform.Translation(0, dy, dz);
            var curves = new List<Curve>();
            foreach (SectionLoop loop in mLoops.Where(l => !l.mIsHole).Concat(mLoops.Where(l => l.mIsHole)))
            {
                Curve c = loop.ToCurve(fillets);
                c.Transform(xform);
                curves.Add(c);
            }
            return curves;
        }
    }
}
