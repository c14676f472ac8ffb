/*
 * Describes welds between two Tekla parts and writes them to the Tekla model, and to IFC as a
 * fastener type. A TEKLAWeld joins a primary and a secondary part using a TEKLAWeldProperties.
 * GenerateWeld builds the Tekla weld object, and setWeld fills it from the properties, attaches it
 * to both parts and inserts it. TEKLAWeldProperties copies the general settings onto the weld and
 * passes the above-line and below-line settings to TEKLAWeldLineProperties. The local enums are
 * cast to Tekla's enums by numeric value, so their member order carries meaning.
 */
using Tekla.Structures;
using Tekla.Structures.Catalogs;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using ZenviNia.Ifc;
using ZenviNia.SolviFen;
using ZenviNia.Structure;
namespace ZenviNia.Structure.TEKLA
{
    public class TEKLAWeld
    {
        internal TEKLAPart Primary;
        internal TEKLAPart Secondary;
        /// <summary>
        /// May be null; setWeld then skips applying properties and only sets the parts.
        /// </summary>
        private TEKLAWeldProperties mProperty; 
        public TEKLAWeld() { }
        /// <summary>
        /// The weld adds itself to primary.Welds; the secondary part gets no back-reference, and
        /// RemoveFromPrimary is the only way to undo this step. A null primary throws here.
        /// </summary>
        public TEKLAWeld(TEKLAPart primary, TEKLAPart secondary, TEKLAWeldProperties prop)
        {
            Primary = primary;
            Primary.Welds.Add(this);
            Secondary = secondary;
            mProperty = prop;
        }
        internal void RemoveFromPrimary()
        {
            Primary.Welds.Remove(this);
        }

        internal virtual void GenerateWeld(TEKLAPart.GenerateOptions options)
        {
            Tekla.Structures.Model.Weld cadweld = new Tekla.Structures.Model.Weld();
            setWeld(cadweld, options);
        }
        /// <summary>
        /// Properties go on first, then both parts; if Insert fails, the message is printed and
        /// Modify is skipped.
        /// </summary>
        protected void setWeld(BaseWeld weld, TEKLAPart.GenerateOptions options)
        {
            TEKLAWeldProperties prop = mProperty;
            if (prop != null)
                prop.ApplyToBaseWeld(weld);
            weld.MainObject = Primary.GetModelPart(options);
            weld.SecondaryObject = Secondary.GetModelPart(options);
            if (!weld.Insert())
            {
                valleBex.printMessage("Failed to create Weld");
                return;
            }
            weld.Modify();
        }

        internal virtual bool UpdateIfcType(IfcProduct host, IfcElement hostel)
        {
            // mProperty must not be null here because it is read without a check; the IFC fastener
            // type is created once and then reused.
            mProperty.UpdateIfcClassification(hostel.Database);
            return true;
        }
    }
    public class TEKLAWeldPolygon : TEKLAWeld
    {
        internal Rhino.Geometry.Polyline Outline;
        internal TEKLAWeldPolygon() : base() { }
        internal TEKLAWeldPolygon(TEKLAPart primary, TEKLAPart secondary, TEKLAWeldProperties prop, Rhino.Geometry.Polyline pl)
            : base(primary, secondary, prop)
        { Outline = pl; }

        internal override void GenerateWeld(TEKLAPart.GenerateOptions options)
        {
            PolygonWeld cadweld = new PolygonWeld();
            Tekla.Structures.Model.Polygon polygon = new Tekla.Structures.Model.Polygon();
            // Each outline vertex is scaled by 1000; a closed Polyline repeats its first point,
            // and that repeat is passed on too.
            foreach (Rhino.Geometry.Point3d pt in Outline)
                polygon.Points.Add(new Tekla.Structures.Geometry3d.Point(pt.X * 1000, pt.Y * 1000, pt.Z * 1000));
            cadweld.Polygon = polygon;
            setWeld(cadweld, options);
        }
    }

    public class TEKLAWeldLineProperties
    {
        /// <summary>
        /// Member order must line up with Tekla's BaseWeld enums, since ApplyToWeld casts by value.
        /// </summary>
        public enum WeldContour { NONE, FLUSH, CONVEX, CONCAVE };
        public enum WeldFinish { NONE, GRIND, MACHINE, CHIP, FINISHED_WELD, SMOOTH_TRANSITION }
        public enum WeldType
        {
            NONE, EDGE_FLANGE, SQUARE_GROOVE_SQUARE_BUTT, BEVEL_GROOVE_SINGLE_V_BUTT, BEVEL_GROOVE_SINGLE_BEVEL_BUTT,
            SINGLE_V_BUTT_WITH_BROAD_ROOT_FACE, SINGLE_BEVEL_BUTT_WITH_BROAD_ROOT_FACE, U_GROOVE_SINGLE_U_BUTT,
            J_GROOVE_J_BUTT, BEVEL_BACKING, FILLET, PLUG, SPOT, SEAM, SLOT, FLARE_BEVEL_GROOVE, FLARE_V_GROOVE, CORNER_FLANGE,
            PARTIAL_PENETRATION_SINGLE_BEVEL_BUTT_PLUS_FILLET, PARTIAL_PENETRATION_SQUARE_GROOVE_PLUS_FILLET,
            _MELT_THROUGH, STEEP_FLANKED_BEVEL_GROOVE_SINGLE_V_BUTT, STEEP_FLANKED_BEVEL_GROOVE_SINGLE_BEVEL_BUTT,
            EDGE, ISO_SURFACING, FOLD, INCLINED
        };
        internal string PrefixLine = "";
        internal double Size;
        internal double Angle;
        internal double Length;
        internal double Pitch;
        internal double RootFace;
        internal double EffectiveThroat;
        internal double RootOpening;
        internal WeldType Type;
        internal WeldContour Contour;
        internal WeldFinish Finish;
        internal TEKLAWeldLineProperties() { }
        internal TEKLAWeldLineProperties(string pre, double size, WeldType type, double angle, WeldContour contour, WeldFinish finish, double length, double pitch, double root, double thr, double opening)
        {
            PrefixLine = pre;
            Size = size;
            Type = type;
            Angle = angle;
            Contour = contour;
            Finish = finish;
            Length = length;
            Pitch = pitch;
            RootFace = root;
            EffectiveThroat = thr;
            RootOpening = opening;
        }
        /// <summary>
        /// bAbove picks the above-line or the below-line set of weld fields, and the same values
        /// can go to either side. Size, RootFace, EffectiveThroat and RootOpening are multiplied by
        /// 1000, so a Size of 0.006 becomes 6. Angle, Length and Pitch are copied unscaled.
        /// </summary>
        internal void ApplyToWeld(BaseWeld weld, bool bAbove)
        {
            if (bAbove)
            {
                weld.PrefixAboveLine = PrefixLine;
                weld.SizeAbove = Size * 1000;
                weld.AngleAbove = Angle;
                weld.LengthAbove = Length;
                weld.PitchAbove = Pitch;
                weld.RootFaceAbove = RootFace * 1000;
                weld.EffectiveThroatAbove = EffectiveThroat * 1000;
                weld.RootOpeningAbove = RootOpening * 1000;
                // The casts keep the numeric value; FILLET is member 10 here and becomes Tekla's
                // value 10.
                weld.TypeAbove = (BaseWeld.WeldTypeEnum)Type;
                weld.ContourAbove = (BaseWeld.WeldContourEnum)Contour;
                weld.FinishAbove = (BaseWeld.WeldFinishEnum)Finish;
            }
            else
            {
                weld.PrefixBelowLine = PrefixLine;
                weld.SizeBelow = Size * 1000;
                weld.AngleBelow = Angle;
                weld.LengthBelow = Length;
                weld.PitchBelow = Pitch;
                weld.RootFaceBelow = RootFace * 1000;
                weld.EffectiveThroatBelow = EffectiveThroat * 1000;
                weld.RootOpeningBelow = RootOpening * 1000;
                weld.TypeBelow = (BaseWeld.WeldTypeEnum)Type;
                weld.ContourBelow = (BaseWeld.WeldContourEnum)Contour;
                weld.FinishBelow = (BaseWeld.WeldFinishEnum)Finish;
            }
        }

    }
    public class TEKLAWeldProperties 
    {
        public enum NDTInspection { NONE, A, B, C, D, E };
        /// <summary>
        /// Values start at 1 so they line up with WeldPositionEnum when cast; PLUS_Z is 5.
        /// </summary>
        public enum Position { PLUS_X = 1, MINUS_X, PLUS_Y, MINUS_Y, PLUS_Z, MINUS_Z };
        public enum Process { NONE, SMAW, SAW, GMAW, FCAW, ESW, EGW };
        public enum Placement { AUTO, MAIN, SECONDARY };
        public enum ElectrodeClassification { NONE, ELECTRODE_35, ELECTRODE_42, ELECTRODE_50, ELECTRODE_E60XX, ELECTRODE_E70XX, ELECTRODE_E80XX, ELECTRODE_E90XX }

        internal string ClassificationName = "";
        internal string ReferenceText = "";
        internal bool IsLocked;
        /// <summary>
        /// Stored inverted: the weld's AroundWeld is the negation, so the default true gives
        /// AroundWeld false.
        /// </summary>
        internal bool NotAroundWeld = true;
        internal bool ShopWeld = true;
        internal bool ConnectAssemblies = true;
        internal Position Position2 = Position.PLUS_X;
        internal double ElectrodeStrength;
        internal double ElectrodeCoefficient;
        internal NDTInspection NdtInspection;
        internal ElectrodeClassification ElectrodeClass;
        internal Process Process2;
        internal TEKLAWeldLineProperties AboveLine = new TEKLAWeldLineProperties();
        internal TEKLAWeldLineProperties BelowLine = new TEKLAWeldLineProperties();
        internal Placement Placement2;
        /// <summary>
        /// Cached IFC type; once set, UpdateIfcClassification never rebuilds it, even when given
        /// another model.
        /// </summary>
        internal IfcFastenerType fastenerType = null;
        internal TEKLAWeldProperties() { }

        internal virtual void ApplyToBaseWeld(BaseWeld weld)
        {
            // Standard and ReferenceText are written only when non-empty, so empty values leave
            // the weld's own.
            if (!string.IsNullOrEmpty(ClassificationName))
                weld.Standard = ClassificationName;
            if (!string.IsNullOrEmpty(ReferenceText))
                weld.ReferenceText = ReferenceText;
            weld.AroundWeld = !NotAroundWeld;
            weld.ShopWeld = ShopWeld;
            weld.ConnectAssemblies = ConnectAssemblies;
            weld.ElectrodeStrength = ElectrodeStrength;
            weld.ElectrodeCoefficient = ElectrodeCoefficient;
            weld.NDTInspection = (BaseWeld.WeldNDTInspectionEnum)NdtInspection;
            weld.ElectrodeClassification = (BaseWeld.WeldElectrodeClassificationEnum)ElectrodeClass;
            weld.ProcessType = (BaseWeld.WeldProcessTypeEnum)Process2;
            // The above line is applied first, then the below line; a null line leaves that side
            // unchanged.
            if (AboveLine != null)
                AboveLine.ApplyToWeld(weld, true);
            if (BelowLine != null)
                BelowLine.ApplyToWeld(weld, false);
            weld.Placement = (BaseWeld.WeldPlacementTypeEnum)Placement2;
            // Position exists only on Weld, so polygon welds skip it.
            if (weld is Tekla.Structures.Model.Weld)
                ((Tekla.Structures.Model.Weld)weld).Position = (Tekla.Structures.Model.Weld.WeldPositionEnum)Position2;
        }
        internal void UpdateIfcClassification(DatabaseIfc model)
        {
            if (fastenerType == null)
            {
                fastenerType = new IfcFastenerType(model, "Weld", IfcFastenerTypeEnum.WELD);
                if (!string.IsNullOrEmpty(ClassificationName))
                {
                    // IFC2x3 links the type through an IfcClassificationReference named after the
                    // classification, while later releases use an IfcClassification directly. With
                    // no ClassificationName, the type gets no classification.
                    if (model.Release == ReleaseVersion.IFC2x3)
                    {
                        IfcClassificationReference cr = new IfcClassificationReference(model);
                        cr.Name = ClassificationName;
                        IfcRelAssociatesClassification rac = new IfcRelAssociatesClassification(cr, fastenerType);

                    }
                    else
                    {
                        IfcClassification classification = new IfcClassification(model, ClassificationName);
                        IfcRelAssociatesClassification rac = new IfcRelAssociatesClassification(classification, fastenerType);
                    }
                }
            }
        }
    }
}
