/*
 * Describes steel and user-drawn cross-sections as classes deriving from StructBaseProperties,
 * with dimensions in metres. Each dimensioned shape stores its fields and then calls initShape. It
 * draws its outline in buildLoops as SectionLoop points, passing a radius as a third Add argument
 * at rounded corners, and names and lists its dimensions through shapeKeyword and shapeDimensions.
 * Most shapes also supply computeTorsion and computeShearAreas. The back-to-back doubles reuse a
 * single shape's loop and its mirror, and the welded box reuses the hollow rectangle.
 * StructGeomProperties and its subclasses hold free loops: ToString writes them as millimetre
 * text, ParseLoops reads that text back, and markHoles decides which loops are holes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rhino.Geometry;
using ZenviNia.Ifc;

namespace ZenviNia.Structure.Props
{
    // The section shapes. Dimensions are in metres; each shape is drawn in the YZ plane (Y across,
    // Z up) centred on its bounding box, outer loop anticlockwise, holes clockwise.

    /// <summary>
    /// A doubly symmetric I section: height h, flange width b, web thickness tw, flange thickness
    /// tf, root radius r.
    /// </summary>
    [Serializable]
    public class StructIProperties : StructBaseProperties
    {
        internal const string KEY = "I";
        public double h, b, tw, tf, r;

        public StructIProperties(string name, double h, double b, double tw, double tf, double r)
        {
            Title = name ?? "";
            this.h = h; this.b = b; this.tw = tw; this.tf = tf; this.r = r;
            initShape();
        }

        internal override List<SectionLoop> buildLoops()
        {
            double H = h / 2, B = b / 2, w = tw / 2;
            // The loop starts at the bottom right flange tip and runs anticlockwise, with the root
            // radius only at the four web-to-flange corners. For h = 0.3 and b = 0.15, the corners
            // lie at Y = ±0.075 and Z = ±0.15.
            var loop = new SectionLoop(false)
                .Add(B, -H).Add(B, -H + tf).Add(w, -H + tf, r).Add(w, H - tf, r).Add(B, H - tf).Add(B, H)
                .Add(-B, H).Add(-B, H - tf).Add(-w, H - tf, r).Add(-w, -H + tf, r).Add(-B, -H + tf).Add(-B, -H);
            return new List<SectionLoop> { loop };
        }
        internal override string shapeKeyword() { return KEY; }
        internal override double[] shapeDimensions() { return new[] { h, b, tw, tf, r }; }
        /// <summary>
        /// Sum of thin rectangles b·t³/3: two flanges plus the web between them. For h 0.3, b 0.15,
        /// tw 0.0071 and tf 0.0107: (0.3·1.225e-6 + 0.2786·3.579e-7)/3 ≈ 1.557e-7 m⁴.
        /// </summary>
        internal override double computeTorsion() { return (2 * b * Math.Pow(tf, 3) + (h - 2 * tf) * Math.Pow(tw, 3)) / 3; }
        /// <summary>
        /// Shear along Y is carried by both flanges; shear along Z is carried by the web over the
        /// full height.
        /// </summary>
        internal override void computeShearAreas() { Asy = 2 * b * tf; Asz = h * tw; }
    }

    /// <summary>
    /// A rectangular hollow section: height h, width b, side wall tw, top and bottom wall tf,
    /// outer corner radius r, inner corner radius ri.
    /// </summary>
    [Serializable]
    public class StructRHSProperties : StructBaseProperties
    {
        internal const string KEY = "RHS";
        public double h, b, tw, tf, r, ri;

        public StructRHSProperties(string name, double h, double b, double tw, double tf, double r, double ri)
        {
            Title = name ?? "";
            this.h = h; this.b = b; this.tw = tw; this.tf = tf; this.r = r; this.ri = ri;
            initShape();
        }

        internal override List<SectionLoop> buildLoops()
        {
            double H = h / 2, B = b / 2;
            // The outer loop runs anticlockwise with radius r at every corner. The inner loop is
            // flagged as a hole and runs the other way, inset by tw at the sides and tf at the top
            // and bottom, with radius ri.
            var outer = new SectionLoop(false).Add(B, -H, r).Add(B, H, r).Add(-B, H, r).Add(-B, -H, r);
            var inner = new SectionLoop(true).Add(B - tw, -H + tf, ri).Add(-B + tw, -H + tf, ri).Add(-B + tw, H - tf, ri).Add(B - tw, H - tf, ri);
            return new List<SectionLoop> { outer, inner };
        }
        internal override string shapeKeyword() { return KEY; }
        internal override double[] shapeDimensions() { return new[] { h, b, tw, tf, r, ri }; }
        /// <summary>
        /// Bredt's formula on the wall centre line: 4·Am² / ∮ds/t.
        /// </summary>
        internal override double computeTorsion()
        {
            // bm and hm are the centre-line width and height, so Am = bm·hm, and ∮ds/t = 2bm/tf +
            // 2hm/tw. For h 0.2, b 0.1 and walls of 0.01: bm 0.09, hm 0.19, J = 4·0.0171²/(18 +
            // 38) ≈ 2.089e-5 m⁴.
            double bm = b - tw, hm = h - tf;
            // A wall of zero thickness, or walls that meet or overlap, would divide by zero or
            // give a negative centre line, so those cases fall back to the base estimate.
            if (bm <= 0 || hm <= 0 || tw <= 0 || tf <= 0)
                return base.computeTorsion();
            return 4 * Math.Pow(bm * hm, 2) / (2 * bm / tf + 2 * hm / tw);
        }
        /// <summary>
        /// The area A is shared between the two directions in proportion to the side lengths. For b
        /// 0.1 and h 0.2, Asy = A/3 and Asz = 2A/3.
        /// </summary>
        internal override void computeShearAreas() { Asy = A * b / (b + h); Asz = A * h / (b + h); }
    }

    /// <summary>
    /// A solid rectangle: height h, width b.
    /// </summary>
    [Serializable]
    public class StructRectProperties : StructBaseProperties
    {
        internal const string KEY = "RECT";
        public double h, b;

        public StructRectProperties(string name, double h, double b)
        {
            Title = name ?? "";
            this.h = h; this.b = b;
            initShape();
        }

        internal override List<SectionLoop> buildLoops()
        {
            double H = h / 2, B = b / 2;
            return new List<SectionLoop> { new SectionLoop(false).Add(B, -H).Add(B, H).Add(-B, H).Add(-B, -H) };
        }
        internal override string shapeKeyword() { return KEY; }
        internal override double[] shapeDimensions() { return new[] { h, b }; }
        internal override double computeTorsion()
        {
            // The formula needs the long side l and the short side t, whatever their orientation.
            // If both dimensions are zero or negative, the method returns 0 rather than dividing
            // by l.
            double l = Math.Max(h, b), t = Math.Min(h, b);
            if (l <= 0)
                return 0;
            // For h 0.2 and b 0.1: t/l = 0.5, and the bracket is 1/3 − 0.21·0.5·(1 − 0.0625/12) ≈
            // 0.22888. So J ≈ 0.2·0.001·0.22888 ≈ 4.578e-5 m⁴.
            return l * Math.Pow(t, 3) * (1.0 / 3.0 - 0.21 * t / l * (1 - Math.Pow(t / l, 4) / 12));
        }
    }

    /// <summary>
    /// An angle: vertical leg h thick tw, horizontal leg b thick tf, heel at the bottom left, root
    /// radius r, toe radius er.
    /// </summary>
    [Serializable]
    public class StructAngleProperties : StructBaseProperties
    {
        internal const string KEY = "L";
        public double h, b, tw, tf, r, er;
        /// <summary>
        /// The lengths of the upright and the lying leg.
        /// </summary>
        public double mLegUp, mLegDown;

        public StructAngleProperties(string name, double h, double b, double tw, double tf, double r, double er)
        {
            Title = name ?? "";
            this.h = h; this.b = b; this.tw = tw; this.tf = tf; this.r = r; this.er = er;
            // The leg lengths are taken from h and b once, at construction.
            mLegUp = h;
            mLegDown = b;
            initShape();
        }

        /// <summary>
        /// The angle with its heel at (y0, 0) and its lying leg towards +Y.
        /// </summary>
        internal SectionLoop angleLoop(double y0)
        {
            // The loop goes from the heel along the bottom of the lying leg, up its toe (radius
            // er), in to the root (radius r), up the inside of the upright leg to its toe (er),
            // and back down the heel side. This direction is anticlockwise.
            return new SectionLoop(false).Add(y0, 0).Add(y0 + b, 0).Add(y0 + b, tf, er).Add(y0 + tw, tf, r).Add(y0 + tw, h, er).Add(y0, h);
        }
        internal override List<SectionLoop> buildLoops()
        {
            // The angle spans Y 0..b and Z 0..h, so moving it by (−b/2, −h/2) centres its bounding
            // box on the origin.
            return new List<SectionLoop> { angleLoop(0).Moved(-b / 2, -h / 2) };
        }
        internal override string shapeKeyword() { return KEY; }
        internal override double[] shapeDimensions() { return new[] { h, b, tw, tf, r, er }; }
        /// <summary>
        /// Each leg counts as a thin rectangle measured to the mid-thickness of the other leg, so
        /// the heel is not counted twice.
        /// </summary>
        internal override double computeTorsion() { return ((h - tf / 2) * Math.Pow(tw, 3) + (b - tw / 2) * Math.Pow(tf, 3)) / 3; }
        internal override void computeShearAreas() { Asy = b * tf; Asz = h * tw; }
    }

    /// <summary>
    /// Two angles back to back, a gap between their upright legs.
    /// </summary>
    [Serializable]
    public class StructAngleDoubleProperties : StructAngleProperties
    {
        /// <summary>
        /// This hides the single angle's KEY; shapeKeyword below returns "LL" for the double.
        /// </summary>
        internal new const string KEY = "LL";
        public double gap;

        public StructAngleDoubleProperties(StructAngleDoubleProperties copy)
            : this(copy, copy.gap)
        {
            Title = copy.Title;
            mIsCatalogue = copy.mIsCatalogue;
        }

        /// <summary>
        /// The base constructor already ran initShape while gap was still 0; running it again after
        /// gap is set lets it see the gap.
        /// </summary>
        internal StructAngleDoubleProperties(StructAngleProperties angle, double gap)
            : base(angle.Title, angle.h, angle.b, angle.tw, angle.tf, angle.r, angle.er)
        {
            this.gap = gap;
            initShape();
        }

        internal override List<SectionLoop> buildLoops()
        {
            // The right angle has its heel at gap/2 with its lying leg outward along +Y, centred
            // in Z. The left angle is its Mirrored copy, so the bounding box stays centred.
            SectionLoop right = angleLoop(gap / 2).Moved(0, -h / 2);
            return new List<SectionLoop> { right, right.Mirrored() };
        }
        internal override string shapeKeyword() { return KEY; }
        internal override double[] shapeDimensions() { return new[] { h, b, tw, tf, r, er, gap }; }
        /// <summary>
        /// Each of the two angles carries the single-angle value, and no joint action between them
        /// is counted.
        /// </summary>
        internal override double computeTorsion() { return 2 * base.computeTorsion(); }
        internal override void computeShearAreas() { Asy = 2 * b * tf; Asz = 2 * h * tw; }
    }

    /// <summary>
    /// A cold-formed lipped channel: height h, flange width b, lip depth bld (0: no lips), wall
    /// thickness tw, inner bend radius r. The web is on the left.
    /// </summary>
    [Serializable]
    public class StructCProperties : StructBaseProperties
    {
        internal const string KEY = "C";
        public double h, b, bld, tw, r;

        public StructCProperties(string name, double h, double b, double bld, double tw, double r)
        {
            Title = name ?? "";
            this.h = h; this.b = b; this.bld = bld; this.tw = tw; this.r = r;
            initShape();
        }

        internal override List<SectionLoop> buildLoops()
        {
            // Outer bends use ro, the inner radius plus the thickness, so the wall stays tw thick
            // around each bend. Lips are drawn only when bld exceeds the thickness; otherwise each
            // flange ends square.
            double t = tw, ro = r + t;
            // The path starts at the outer bottom-left corner, runs along the bottom and round any
            // lip, then back along the inside and up the web. It finishes across the top and down
            // the outside of the web, which is anticlockwise.
            var loop = new SectionLoop(false).Add(0, 0, ro);
            if (bld > t)
                loop.Add(b, 0, ro).Add(b, bld).Add(b - t, bld).Add(b - t, t, r);
            else
                loop.Add(b, 0).Add(b, t);
            loop.Add(t, t, r).Add(t, h - t, r);
            if (bld > t)
                loop.Add(b - t, h - t, r).Add(b - t, h - bld).Add(b, h - bld).Add(b, h, ro);
            else
                loop.Add(b, h - t).Add(b, h);
            loop.Add(0, h, ro);
            // Drawn in 0..b by 0..h, the loop is shifted by half of each to centre it.
            return new List<SectionLoop> { loop.Moved(-b / 2, -h / 2) };
        }
        internal override string shapeKeyword() { return KEY; }
        internal override double[] shapeDimensions() { return new[] { h, b, bld, tw, r }; }
        internal override double computeTorsion()
        {
            // Centre-line developed length times tw³/3. For h 0.2, b 0.075, bld 0.02 and tw 0.002,
            // the length is 0.198 + 0.146 + 0.038 = 0.382, so J ≈ 0.382·8e-9/3 ≈ 1.019e-9 m⁴.
            double length = (h - tw) + 2 * (b - tw) + (bld > tw ? 2 * (bld - tw / 2) : 0);
            return length * Math.Pow(tw, 3) / 3;
        }
        /// <summary>
        /// Both flanges share the single wall thickness tw, so Asy uses tw, not a separate flange
        /// thickness.
        /// </summary>
        internal override void computeShearAreas() { Asy = 2 * b * tw; Asz = h * tw; }
    }

    /// <summary>
    /// A hot-rolled channel: height h, flange width b, web thickness tw, flange thickness tf, root
    /// radius r, toe radius er. The web is on the left, the flanges point to +Y.
    /// </summary>
    [Serializable]
    public class StructChannelProperties : StructBaseProperties
    {
        internal const string KEY = "U";
        public double h, b, tw, tf, r, er;

        public StructChannelProperties(string name, double h, double b, double tw, double tf, double r, double er)
        {
            Title = name ?? "";
            this.h = h; this.b = b; this.tw = tw; this.tf = tf; this.r = r; this.er = er;
            initShape();
        }

        /// <summary>
        /// The channel with the back of its web at Y = y0 and its flanges towards +Y, centred on Z.
        /// </summary>
        internal SectionLoop channelLoop(double y0)
        {
            double H = h / 2;
            // Eight points, anticlockwise from the bottom of the web back: flange tips get the toe
            // radius er and the inside web corners get the root radius r.
            return new SectionLoop(false).Add(y0, -H).Add(y0 + b, -H).Add(y0 + b, -H + tf, er).Add(y0 + tw, -H + tf, r)
                .Add(y0 + tw, H - tf, r).Add(y0 + b, H - tf, er).Add(y0 + b, H).Add(y0, H);
        }
        /// <summary>
        /// The web back at −b/2 and the flange tips at +b/2 centre the bounding box in Y.
        /// </summary>
        internal override List<SectionLoop> buildLoops() { return new List<SectionLoop> { channelLoop(-b / 2) }; }
        internal override string shapeKeyword() { return KEY; }
        internal override double[] shapeDimensions() { return new[] { h, b, tw, tf, r, er }; }
        internal override double computeTorsion() { return (2 * b * Math.Pow(tf, 3) + (h - 2 * tf) * Math.Pow(tw, 3)) / 3; }
        internal override void computeShearAreas() { Asy = 2 * b * tf; Asz = h * tw; }
    }

    /// <summary>
    /// Two channels back to back, a gap between their webs.
    /// </summary>
    [Serializable]
    public class StructChannelDoubleProperties : StructChannelProperties
    {
        internal new const string KEY = "UU";
        public double gap;

        public StructChannelDoubleProperties(StructChannelDoubleProperties copy)
            : this(copy, copy.gap)
        {
            Title = copy.Title;
            mIsCatalogue = copy.mIsCatalogue;
        }

        /// <summary>
        /// As with the double angle, initShape is called again once gap has replaced the base
        /// constructor's zero.
        /// </summary>
        internal StructChannelDoubleProperties(StructChannelProperties channel, double gap)
            : base(channel.Title, channel.h, channel.b, channel.tw, channel.tf, channel.r, channel.er)
        {
            this.gap = gap;
            initShape();
        }

        internal override List<SectionLoop> buildLoops()
        {
            // The right channel's web back sits at gap/2 with flanges pointing outward; its mirror
            // gives the left one, so the webs face each other across the gap.
            SectionLoop right = channelLoop(gap / 2);
            return new List<SectionLoop> { right, right.Mirrored() };
        }
        internal override string shapeKeyword() { return KEY; }
        internal override double[] shapeDimensions() { return new[] { h, b, tw, tf, r, er, gap }; }
        internal override double computeTorsion() { return 2 * base.computeTorsion(); }
        /// <summary>
        /// Four flanges across the pair carry shear along Y, and two webs carry shear along Z.
        /// </summary>
        internal override void computeShearAreas() { Asy = 4 * b * tf; Asz = 2 * h * tw; }
    }

    /// <summary>
    /// A circular hollow section: outside diameter d, wall thickness t.
    /// </summary>
    [Serializable]
    public class StructCHSProperties : StructBaseProperties
    {
        internal const string KEY = "CHS";
        public double d, t;

        public StructCHSProperties(string name, double d, double t)
        {
            Title = name ?? "";
            this.d = d; this.t = t;
            initShape();
        }

        internal override List<SectionLoop> buildLoops()
        {
            var loops = new List<SectionLoop> { SectionLoop.Circle(0, 0, d / 2, false) };
            // The hole is added only for a positive wall thinner than the radius; otherwise the
            // section is drawn as a solid disc.
            if (t > 0 && 2 * t < d)
                loops.Add(SectionLoop.Circle(0, 0, d / 2 - t, true));
            return loops;
        }
        internal override string shapeKeyword() { return KEY; }
        internal override double[] shapeDimensions() { return new[] { d, t }; }
        /// <summary>
        /// Polar moment of the annulus, with the inner diameter clamped at 0 for thick walls. For d
        /// 0.1 and t 0.005: π(1e-4 − 6.561e-5)/32 ≈ 3.376e-6 m⁴.
        /// </summary>
        internal override double computeTorsion() { return Math.PI * (Math.Pow(d, 4) - Math.Pow(Math.Max(0, d - 2 * t), 4)) / 32; }
        /// <summary>
        /// 2A/π is the usual shear area of a thin circular tube, the same in both directions.
        /// </summary>
        internal override void computeShearAreas() { Asy = Asz = 2 * A / Math.PI; }
        internal override IfcProfileDef CreateProfileDef(DatabaseIfc db, string name, double scale, List<int> ids)
        {
            // A zero or negative scale would divide by zero or flip the sizes, so it is treated as
            // 1. With scale 0.001, d 0.1 and t 0.005 give a radius of 50 and a wall of 5.
            if (scale <= 0)
                scale = 1;
            return new IfcCircleHollowProfileDef(db, name, d / 2 / scale, t / scale);
        }
    }

    /// <summary>
    /// A solid round bar of diameter d.
    /// </summary>
    [Serializable]
    public class StructCircProperties : StructBaseProperties
    {
        internal const string KEY = "ROD";
        public double d;

        public StructCircProperties(string name, double d)
        {
            Title = name ?? "";
            this.d = d;
            initShape();
        }

        internal override List<SectionLoop> buildLoops() { return new List<SectionLoop> { SectionLoop.Circle(0, 0, d / 2, false) }; }
        internal override string shapeKeyword() { return KEY; }
        internal override double[] shapeDimensions() { return new[] { d }; }
        internal override double computeTorsion() { return Math.PI * Math.Pow(d, 4) / 32; }
        /// <summary>
        /// A solid circle's shear area is taken as 0.9 of its full area in both directions.
        /// </summary>
        internal override void computeShearAreas() { Asy = Asz = 0.9 * A; }
        internal override IfcProfileDef CreateProfileDef(DatabaseIfc db, string name, double scale, List<int> ids)
        {
            if (scale <= 0)
                scale = 1;
            // The IFC profile takes a radius, half of d, divided by the same scale.
            return new IfcCircleProfileDef(db, name, d / 2 / scale, ids);
        }
    }

    /// <summary>
    /// An I section with unequal flanges and a tapering web: depth d; top flange bf1 by tf1;
    /// bottom flange bf2 by tf2; web thickness bw1 under the top flange and tw1 over the bottom
    /// one.
    /// </summary>
    [Serializable]
    public class StructTapIProperties : StructBaseProperties
    {
        internal const string KEY = "TAPI";
        public double d, bw1, bf1, tf1, tw1, tf2, bf2;

        public StructTapIProperties(string name, double d, double bw1, double bf1, double tf1, double tw1, double tf2, double bf2)
        {
            Title = name ?? "";
            this.d = d; this.bw1 = bw1; this.bf1 = bf1; this.tf1 = tf1; this.tw1 = tw1; this.tf2 = tf2; this.bf2 = bf2;
            initShape();
        }

        internal override List<SectionLoop> buildLoops()
        {
            // The web edges run straight from half-width wb above the bottom flange to wt under
            // the top flange. No radii are drawn, so the taper shows as sloping lines.
            double H = d / 2, B1 = bf1 / 2, B2 = bf2 / 2, wt = bw1 / 2, wb = tw1 / 2;
            var loop = new SectionLoop(false)
                .Add(B2, -H).Add(B2, -H + tf2).Add(wb, -H + tf2).Add(wt, H - tf1).Add(B1, H - tf1).Add(B1, H)
                .Add(-B1, H).Add(-B1, H - tf1).Add(-wt, H - tf1).Add(-wb, -H + tf2).Add(-B2, -H + tf2).Add(-B2, -H);
            return new List<SectionLoop> { loop };
        }
        internal override string shapeKeyword() { return KEY; }
        internal override double[] shapeDimensions() { return new[] { d, bw1, bf1, tf1, tw1, tf2, bf2 }; }
        internal override double computeTorsion()
        {
            // The tapering web is treated as a rectangle of its mean thickness between the
            // flanges.
            double tw = (bw1 + tw1) / 2;
            return (bf1 * Math.Pow(tf1, 3) + bf2 * Math.Pow(tf2, 3) + (d - tf1 - tf2) * Math.Pow(tw, 3)) / 3;
        }
        /// <summary>
        /// The web shear area uses the mean web thickness over the full depth.
        /// </summary>
        internal override void computeShearAreas() { Asy = bf1 * tf1 + bf2 * tf2; Asz = d * (bw1 + tw1) / 2; }
    }

    /// <summary>
    /// A tee with a tapering stem: depth d, flange width bw1 and thickness tf1 (on top), stem
    /// thickness bw2 under the flange and tf3 at its toe.
    /// </summary>
    [Serializable]
    public class StructTapTeeProperties : StructBaseProperties
    {
        internal const string KEY = "TAPT";
        public double d, bw1, bw2, tf1, tf3;

        public StructTapTeeProperties(string name, double d, double bw1, double bw2, double tf1, double tf3)
        {
            Title = name ?? "";
            this.d = d; this.bw1 = bw1; this.bw2 = bw2; this.tf1 = tf1; this.tf3 = tf3;
            initShape();
        }

        internal override List<SectionLoop> buildLoops()
        {
            // The tee is drawn with the flange top at Z = 0 and the stem toe at Z = −d. The loop
            // starts at the toe and runs anticlockwise; moving it up by d/2 centres it.
            double B = bw1 / 2, w2 = bw2 / 2, w3 = tf3 / 2;
            var loop = new SectionLoop(false)
                .Add(-w3, -d).Add(w3, -d).Add(w2, -tf1).Add(B, -tf1).Add(B, 0).Add(-B, 0).Add(-B, -tf1).Add(-w2, -tf1);
            return new List<SectionLoop> { loop.Moved(0, d / 2) };
        }
        internal override string shapeKeyword() { return KEY; }
        internal override double[] shapeDimensions() { return new[] { d, bw1, bw2, tf1, tf3 }; }
        internal override double computeTorsion()
        {
            // As for the tapered I, the stem counts at its mean thickness below the flange.
            double tw = (bw2 + tf3) / 2;
            return (bw1 * Math.Pow(tf1, 3) + (d - tf1) * Math.Pow(tw, 3)) / 3;
        }
        internal override void computeShearAreas() { Asy = bw1 * tf1; Asz = d * (bw2 + tf3) / 2; }
    }

    /// <summary>
    /// A box welded from plates: height h, width b, webs tw, flanges tf, sharp corners.
    /// </summary>
    [Serializable]
    public class StructWeldedBox : StructRHSProperties
    {
        internal new const string KEY = "BOX";

        /// <summary>
        /// Zero outer and inner radii give the welded box its sharp corners. The hollow rectangle's
        /// loops, Bredt torsion and shear areas are inherited unchanged.
        /// </summary>
        public StructWeldedBox(string name, double h, double b, double tw, double tf)
            : base(name, h, b, tw, tf, 0, 0)
        {
        }

        internal override string shapeKeyword() { return KEY; }
        /// <summary>
        /// The radii are left out of the dimension list, since they are always zero here.
        /// </summary>
        internal override double[] shapeDimensions() { return new[] { h, b, tw, tf }; }
    }

    /// <summary>
    /// A section given by its loops rather than by dimensions. Its canonical text lists the loops in
    /// millimetres: "M y z" starts a loop, "L y z" runs a line to a point, "A y z y z" an arc
    /// through a point to a point, and "C y z r" is a whole circle.
    /// </summary>
    [Serializable]
    public class StructGeomProperties : StructBaseProperties
    {
        internal const string GEO = "GEO";
        internal List<SectionLoop> mLoops = new List<SectionLoop>();

        public StructGeomProperties() { }

        internal override List<SectionLoop> buildLoops() { return mLoops.Select(l => l.Moved(0, 0)).ToList(); }
        internal virtual string keyword() { return GEO; }

        public override string ToString()
        {
            // A catalogue section with a title is written as its title alone; otherwise the text
            // is the keyword followed by every loop.
            if (mIsCatalogue && !string.IsNullOrEmpty(Title))
                return Title;
            var sb = new StringBuilder(keyword());
            foreach (SectionLoop loop in mLoops)
                writeLoop(loop, sb);
            return sb.ToString();
        }

        static string P(double y, double z) { return " " + FormatMm(y) + " " + FormatMm(z); }

        static void writeLoop(SectionLoop loop, StringBuilder sb)
        {
            // A loop with no curve but a positive circle radius is stored as a centre and radius,
            // and is written as one C token.
            if (loop.mCurve == null && loop.mCircleRadius > 0)
            {
                sb.Append(" C" + P(loop.mCentre.X, loop.mCentre.Y) + " " + FormatMm(loop.mCircleRadius));
                return;
            }
            if (loop.mCurve == null)
            {
                // A polygon loop writes its first outline point as M and the rest as L. The
                // closing edge is left implicit, because ParseLoops closes each loop itself.
                List<Point2d> pts = loop.Outline(true);
                sb.Append(" M" + P(pts[0].X, pts[0].Y));
                for (int i = 1; i < pts.Count; i++)
                    sb.Append(" L" + P(pts[i].X, pts[i].Y));
                return;
            }
            Curve c = loop.mCurve;
            // A closed curve that Rhino recognises as a circle within 1e-9 is written compactly.
            // Curves lie in the YZ plane, so Y and Z of its points become the text's y and z.
            if (c.IsClosed && c.TryGetCircle(out Circle circle, 1e-9))
            {
                sb.Append(" C" + P(circle.Center.Y, circle.Center.Z) + " " + FormatMm(circle.Radius));
                return;
            }
            sb.Append(" M" + P(c.PointAtStart.Y, c.PointAtStart.Z));
            writeSegments(c, sb);
        }

        static void writeSegments(Curve c, StringBuilder sb)
        {
            // Poly-curves are walked segment by segment, recursively, so nested poly-curves
            // flatten into one run of tokens after the loop's M.
            if (c is PolyCurve pc)
            {
                for (int i = 0; i < pc.SegmentCount; i++)
                    writeSegments(pc.SegmentCurve(i), sb);
            }
            else if (c.TryGetPolyline(out Polyline pl))
            {
                // The polyline's first point is the pen's current position, so writing starts from
                // the second vertex.
                for (int i = 1; i < pl.Count; i++)
                    sb.Append(" L" + P(pl[i].Y, pl[i].Z));
            }
            else if (c.IsLinear(1e-9))
            {
                sb.Append(" L" + P(c.PointAtEnd.Y, c.PointAtEnd.Z));
            }
            else if (c.TryGetArc(out Arc _, 1e-9))
            {
                // The point at the middle of the arc's domain lies on the arc, giving the
                // through-point that A needs before the end point.
                Point3d m = c.PointAt(c.Domain.Mid), e = c.PointAtEnd;
                sb.Append(" A" + P(m.Y, m.Z) + P(e.Y, e.Z));
            }
            else
            {
                // Any other curve is approximated by 16 lines at equal normalised parameter steps;
                // i runs to 16, so the last point is the curve's end.
                const int steps = 16;
                for (int i = 1; i <= steps; i++)
                {
                    Point3d p = c.PointAt(c.Domain.ParameterAt((double)i / steps));
                    sb.Append(" L" + P(p.Y, p.Z));
                }
            }
        }

        /// <summary>
        /// Reads the loop text of ToString; POLY accepts straight lines only. Null when malformed.
        /// </summary>
        internal static StructBaseProperties ParseLoops(string key, string text)
        {
            // For example, "M 0 0 L 100 0 L 100 50 L 0 50" becomes one loop through (0,0),
            // (0.1,0), (0.1,0.05) and (0,0.05) in metres, and close adds the edge back to the
            // start.
            string[] tok = text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            var curves = new List<Curve>();
            var polys = new List<SectionLoop>();
            PolyCurve current = null;
            SectionLoop poly = null;
            Point3d last = Point3d.Origin, first = Point3d.Origin;
            bool isPoly = key == StructPoly.POLY;
            int i = 0;
            // take reads the next n tokens as numbers and advances the shared index i. It gives
            // null when too few tokens remain or when ParseNumbers yields null, and converts
            // millimetres to metres.
            double[] take(int n)
            {
                if (i + n > tok.Length)
                    return null;
                double[] v = ParseNumbers(string.Join(" ", tok, i, n), new[] { ' ' });
                i += n;
                return v?.Select(x => x / 1000.0).ToArray();
            }
            // close finishes whatever loop is open: it adds a line back to the start when the pen
            // is elsewhere, and keeps the curve only if it has segments. It keeps the polygon only
            // with at least three points, then clears both so the next token starts fresh.
            void close()
            {
                if (current != null)
                {
                    if (last.DistanceTo(first) > 1e-9)
                        current.Append(new Line(last, first));
                    if (current.SegmentCount > 0)
                        curves.Add(current);
                }
                current = null;
                if (poly != null && poly.mPoints.Count > 2)
                    polys.Add(poly);
                poly = null;
            }
            while (i < tok.Length)
            {
                // Operators are upper-cased, so lower-case letters are accepted too.
                string op = tok[i++].ToUpperInvariant();
                double[] v;
                switch (op)
                {
                    case "M":
                        close();
                        if ((v = take(2)) == null) return null;
                        // Points are placed at X = 0 so that text y and z become model Y and Z,
                        // matching the plane ToString reads them from.
                        first = last = new Point3d(0, v[0], v[1]);
                        current = new PolyCurve();
                        poly = new SectionLoop(false).Add(v[0], v[1]);
                        break;
                    case "L":
                        if (current == null || (v = take(2)) == null) return null;
                        var p = new Point3d(0, v[0], v[1]);
                        // Zero-length steps are skipped. A step back onto the first point adds its
                        // edge to the curve but not a repeat vertex to the polygon. So "L 0 0"
                        // closing the example above leaves four polygon points, and close then
                        // adds no second closing line.
                        if (p.DistanceTo(last) > 1e-9)
                        {
                            current.Append(new Line(last, p));
                            if (p.DistanceTo(first) > 1e-9)
                                poly.Add(v[0], v[1]);
                        }
                        last = p;
                        break;
                    case "A":
                        // POLY text allows no arcs; the arc runs from the pen through the first
                        // point to the second.
                        if (isPoly || current == null || (v = take(4)) == null) return null;
                        var e = new Point3d(0, v[2], v[3]);
                        current.Append(new Arc(last, new Point3d(0, v[0], v[1]), e));
                        last = e;
                        break;
                    case "C":
                        if (isPoly || (v = take(3)) == null) return null;
                        // A circle ends any open loop; since current is then null, an L or A
                        // straight after it fails until a new M.
                        close();
                        // The circle's plane has its origin at the centre and its axes along Y and
                        // Z, so it lies in the section plane.
                        curves.Add(new ArcCurve(new Circle(new Plane(new Point3d(0, v[0], v[1]), Vector3d.YAxis, Vector3d.ZAxis), v[2])));
                        break;
                    default:
                        return null;
                }
            }
            // The last loop has no following M to close it. A text with no usable loop gives null,
            // as does any unknown operator or short number list above.
            close();
            if (isPoly)
                return polys.Count == 0 ? null : new StructPoly("", polys);
            return curves.Count == 0 ? null : new StructUserCurveProperties("", curves);
        }

        /// <summary>
        /// Marks as holes the loops that lie inside another loop.
        /// </summary>
        internal static void markHoles(List<SectionLoop> loops)
        {
            // Each loop's first outline vertex is tested against every other loop's outline; being
            // inside any of them makes it a hole. A loop inside a hole is therefore also marked a
            // hole. Loops with an empty outline stay solid.
            List<List<Point2d>> outlines = loops.Select(l => l.Outline(true)).ToList();
            for (int i = 0; i < loops.Count; i++)
            {
                loops[i].mIsHole = false;
                if (outlines[i].Count == 0)
                    continue;
                for (int j = 0; j < loops.Count; j++)
                    if (j != i && inside(outlines[i][0], outlines[j]))
                        loops[i].mIsHole = true;
            }
        }

        /// <summary>
        /// Even-odd ray casting towards +X: each edge that straddles p's height and crosses right
        /// of p flips the result. The straddle test guarantees the two Y values differ, so the
        /// division is defined. For the unit square and p (0.5, 0.5), only the right edge flips c,
        /// giving true.
        /// </summary>
        static bool inside(Point2d p, List<Point2d> poly)
        {
            bool c = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
            {
                if (((poly[i].Y > p.Y) != (poly[j].Y > p.Y)) && (p.X < (poly[j].X - poly[i].X) * (p.Y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X))
                    c = !c;
            }
            return c;
        }

        internal override double computeTorsion()
        {
            // Saint-Venant's estimate only holds for a solid outline; with holes, Bredt's formula on
            // the mean of the outer and inner loops.
            if (mGeom != null && mGeom.mLoops.Count == 2 && mGeom.mLoops[1].mIsHole)
            {
                // Math.Abs keeps both areas positive whatever sign PolygonMoments gives for the
                // loop's direction.
                double ao = Math.Abs(SectionLoop.PolygonMoments(mGeom.mLoops[0].Outline(true)).Area);
                double ai = Math.Abs(SectionLoop.PolygonMoments(mGeom.mLoops[1].Outline(true)).Area);
                double po = perimeter(mGeom.mLoops[0].Outline(true)), pi = perimeter(mGeom.mLoops[1].Outline(true));
                double pm = (po + pi) / 2, am = (ao + ai) / 2;
                if (pm > 0)
                {
                    // The mean wall thickness is the wall area over the mean perimeter. For a 0.1
                    // square with a 0.08 square hole: ao 0.01, ai 0.0064, pm 0.36, am 0.0082, t
                    // 0.01, so J = 4·0.0082²·0.01/0.36 ≈ 7.47e-6 m⁴.
                    double t = (ao - ai) / pm;
                    return 4 * am * am * t / pm;
                }
            }
            return base.computeTorsion();
        }

        static double perimeter(List<Point2d> pts)
        {
            double l = 0;
            // The modulo wraps the last point back to the first, so the perimeter is that of the
            // closed polygon; an empty list gives 0.
            for (int i = 0; i < pts.Count; i++)
                l += pts[i].DistanceTo(pts[(i + 1) % pts.Count]);
            return l;
        }
    }

    /// <summary>
    /// A section from curves in the YZ plane (metres): the loop containing the others is the
    /// outline, loops inside it are holes.
    /// </summary>
    [Serializable]
    public class StructUserCurveProperties : StructGeomProperties
    {
        public StructUserCurveProperties(StructUserCurveProperties copy)
        {
            Title = copy.Title;
            mIsCatalogue = copy.mIsCatalogue;
            mLoops = copy.mLoops.Select(l => l.Moved(0, 0)).ToList();
            initShape();
        }

        public StructUserCurveProperties(string name, List<Curve> curves)
        {
            Title = name ?? "";
            // Null curves are skipped. Every loop starts as a solid, and markHoles then flags
            // those lying inside another loop.
            foreach (Curve c in curves)
                if (c != null)
                    mLoops.Add(SectionLoop.FromCurve(c, false));
            markHoles(mLoops);
            initShape();
        }
    }

    /// <summary>
    /// A section from polygons in the YZ plane (metres).
    /// </summary>
    [Serializable]
    public class StructPoly : StructGeomProperties
    {
        internal const string POLY = "POLY";

        public StructPoly(StructPoly copy)
        {
            Title = copy.Title;
            mIsCatalogue = copy.mIsCatalogue;
            mLoops = copy.mLoops.Select(l => l.Moved(0, 0)).ToList();
            initShape();
        }

        internal StructPoly(string name, List<SectionLoop> loops)
        {
            Title = name ?? "";
            // The given list becomes mLoops itself, and markHoles sets the hole flags on those
            // same SectionLoop objects.
            mLoops = loops;
            markHoles(mLoops);
            initShape();
        }

        /// <summary>
        /// ToString starts a POLY section's text with this keyword, matching the key on which
        /// ParseLoops builds a StructPoly and refuses arcs and circles.
        /// </summary>
        internal override string keyword() { return POLY; }
    }
}
