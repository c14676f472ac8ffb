/*
 * Component bases that draw one or two clickable buttons below the standard component box. Both
 * bases build valroLixButtonComponent_Attributes from getButtonText and getButtonTextTwo; an empty
 * second text gives a single button. Pressing over a button sets its Activate flag and captures
 * the mouse, releasing expires the owner's solution and then clears the flags, and ButtonActivate
 * and ButtonTwoActivate let the solve code read those flags.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Special;
using Rhino;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ZenviNia.GH
{
    public abstract class valroLixButtonComponentNonSolve : GH_Component
    {
        public abstract string getButtonText();
        /// <summary>
        /// The empty default makes the attributes draw only one button.
        /// </summary>
        public virtual string getButtonTextTwo() { return ""; }
        public valroLixButtonComponentNonSolve() : base("ConsolableComponent", "Component", "Console for your experiments", "Params", "Params") { }
        public valroLixButtonComponentNonSolve(string sName, string sAbbreviation, string sDescription, string sCategory, string sSubCategory) : base(sName, sAbbreviation, sDescription, sCategory, sSubCategory) { }
        /// <summary>
        /// Creates an instance of GH_ComponentAttributes for this object.
        /// </summary>
        public override void CreateAttributes() { m_attributes = new valroLixButtonComponent_Attributes(this, getButtonText(), getButtonTextTwo()); }
        /// <summary>
        /// Returns false when attributes are missing or of another type, so derived code can call
        /// it before the attributes exist.
        /// </summary>
        protected bool ButtonActivate() { return (m_attributes as valroLixButtonComponent_Attributes)?.Activate ?? false; }
        protected bool ButtonTwoActivate() { return (m_attributes as valroLixButtonComponent_Attributes)?.Activate2 ?? false; }
    }
    /// <summary>
    /// Same button wiring as valroLixButtonComponentNonSolve, placed on valroLixSolveBase.
    /// </summary>
    public abstract class valroLixButtonComponentSolveBase : valroLixSolveBase
    {
        public abstract string getButtonText();
        public virtual string getButtonTextTwo() { return ""; }
        public valroLixButtonComponentSolveBase() : base("valroLixButtonComponentSolveBase", "Component", "Console for your experiments", "Params", "Params") { }
        public valroLixButtonComponentSolveBase(string sName, string sAbbreviation, string sDescription, string sCategory, string sSubCategory) : base(sName, sAbbreviation, sDescription, sCategory, sSubCategory) { }
        /// <summary>
        /// Creates an instance of GH_ComponentAttributes for this object.
        /// </summary>
        public override void CreateAttributes() { m_attributes = new valroLixButtonComponent_Attributes(this, getButtonText(), getButtonTextTwo()); }
        protected bool ButtonActivate() { return (m_attributes as valroLixButtonComponent_Attributes)?.Activate ?? false; }
        protected bool ButtonTwoActivate() { return (m_attributes as valroLixButtonComponent_Attributes)?.Activate2 ?? false; }
    }
    public class valroLixButtonComponent_Attributes : GH_ComponentAttributes
    {
        /// <summary>
        /// Canvas rectangle of the first button, set by Layout and used for drawing and hit tests.
        /// </summary>
        private System.Drawing.Rectangle plc { get; set; }
        /// <summary>
        /// Second button's rectangle; with one button it stays empty, and an empty RectangleF
        /// contains no point, so its hit tests never match.
        /// </summary>
        private System.Drawing.Rectangle pld { get; set; }
        /// <summary>
        /// True from a press on the matching button until the next left release.
        /// </summary>
        public bool Activate, Activate2;
        string buttonText, buttonTwoText;
        bool doButton2 = false;

        public valroLixButtonComponent_Attributes(GH_Component owner, String buttonText1, string buttonText2) : base(owner)
        {
            buttonText = buttonText1;
            if (!String.IsNullOrEmpty(buttonText2))
            {
                doButton2 = true;
                buttonTwoText = buttonText2;
            }
        }
        /// <summary>
        /// Each button adds a 22-unit row under the base layout. For example, a box at Y 0 and
        /// height 60 with two buttons grows to 104; the first row is 60 to 82, inset by 2 to Y 62
        /// and height 18, and the second is 82 to 104, inset to Y 84.
        /// </summary>
        protected override void Layout()
        {
            base.Layout();
            System.Drawing.Rectangle b = Grasshopper.Kernel.GH_Convert.ToRectangle(Bounds);
            if (doButton2)
                b.Height += 44;
            else b.Height += 22;
            System.Drawing.Rectangle c1 = b;
            c1.Y = c1.Bottom - (doButton2 ? 44 : 22);
            c1.Height = 22;
            c1.Inflate(-2, -2);
            if (doButton2)
            {
                System.Drawing.Rectangle c2 = b;
                c2.Y = c2.Bottom - 22;
                c2.Height = 22;
                c2.Inflate(-2, -2);
                pld = c2;
            }
            Bounds = b;
            plc = c1;
        }
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            if (channel == GH_CanvasChannel.Objects)
            {
                // A pressed button is drawn with the blue palette, an idle one with black; each
                // capsule is disposed right after rendering.
                GH_Capsule e = Activate ? GH_Capsule.CreateTextCapsule(plc, plc, GH_Palette.Blue, buttonText, 2, 0) : GH_Capsule.CreateTextCapsule(plc, plc, GH_Palette.Black, buttonText, 2, 0);
                e.Render(graphics, Selected, Owner.Locked, false);
                e.Dispose();
                if (doButton2)
                {
                    GH_Capsule f = Activate2 ? GH_Capsule.CreateTextCapsule(pld, pld, GH_Palette.Blue, buttonTwoText, 2, 0) : GH_Capsule.CreateTextCapsule(pld, pld, GH_Palette.Black, buttonTwoText, 2, 0);
                    f.Render(graphics, Selected, Owner.Locked, false);
                    f.Dispose();
                }
            }
        }
        public override GH_ObjectResponse RespondToMouseUp(Grasshopper.GUI.Canvas.GH_Canvas sender, Grasshopper.GUI.GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left)
            {
                RectangleF DoRect1 = plc;
                if (DoRect1.Contains(e.CanvasLocation))
                {
                    // The owner is expired while Activate is still true and only cleared
                    // afterwards, so ButtonActivate reads true for any solve that runs before the
                    // reset.
                    Owner.ExpireSolution(true);
                    Activate = false;
                    sender.Refresh();
                    return GH_ObjectResponse.Handled;
                }
                else
                {
                    RectangleF DoRectTwo = pld;
                    if (DoRectTwo.Contains(e.CanvasLocation))
                        Owner.ExpireSolution(true);
                    // Any left release outside the first button is handled here, which clears
                    // Activate and Activate2 and stops the base from seeing it.
                    Activate = false;
                    Activate2 = false;
                    sender.Refresh();
                    return GH_ObjectResponse.Handled;
                }
            }
            return base.RespondToMouseUp(sender, e);
        }
        /// <summary>
        /// The first button is checked first, so if the rectangles overlapped it would take the
        /// press.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDown(Grasshopper.GUI.Canvas.GH_Canvas sender, Grasshopper.GUI.GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left)
            {
                RectangleF DoRect1 = plc;
                if (DoRect1.Contains(e.CanvasLocation))
                {
                    Activate = true;
                    sender.Refresh();
                    // Capturing makes the canvas route the matching release back to these
                    // attributes.
                    return GH_ObjectResponse.Capture;
                }
                else
                {
                    RectangleF DoRectTwo = pld;
                    if (DoRectTwo.Contains(e.CanvasLocation))
                    {
                        Activate2 = true;
                        sender.Refresh();
                        return GH_ObjectResponse.Capture;
                    }
                }                
            }
            // Presses outside the buttons and non-left presses go to the base, keeping normal
            // selection and dragging.
            return base.RespondToMouseDown(sender, e);
        }
    }
}
