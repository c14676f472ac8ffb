/*
 * Builds a Tekla Grid from grid data held in model units. CreateGrid scales each coordinate list
 * and extension vector by 1000 and joins the scaled values into space-separated strings. It joins
 * the label lists the same way and copies over the colour, magnetism and name. The Grid is
 * returned without being inserted into the model.
 */
using System.Collections.Generic;
using Grasshopper.Kernel.Parameters.Hints;
using Grasshopper.Kernel.Parameters;
using System.Windows.Forms;
using GH_IO.Serialization;
using Tekla.Structures.Model;
using Tekla.Structures.Catalogs;
using Tekla.Structures.Geometry3d;
using GH_IO.Types;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using System.Drawing;

	   internal class TEKLAGrid: ZenviNia.Structure.StructObj
	   {
	      internal Rhino.Geometry.Vector3d ExtensionLeft, ExtensionRight; internal bool IsMagnetic = false;
	      List<string> _xl = new List<string>(), _yl = new List<string>(), _zl = new List<string>();
	      internal List<double> CoordinatesX = new List<double>(), CoordinatesY = new List<double>(), CoordinatesZ = new List<double>();
	      public TEKLAGrid () : base () { }
	      internal TEKLAGrid(string name, Color c, List<double> xac, List<double> yac, List<double> zac, ZenviNia.Structure.Props.StructPropSec s, Rhino.Geometry.Vector3d extL, NumberingSeries nsx, NumberingSeries nsy, List<Rhino.Geometry.Plane> lp) { }
	      internal Grid CreateGrid(Model model)
	      {
	         Grid g = new Grid();
	         // An empty Color is not copied, so the Grid keeps whatever colour it is created with.
	         if(!Color.IsEmpty)
	            g.Color = Color.ToArgb();
	         string s = "";
	         for (int i =0; i< CoordinatesX.Count;i++)
	            s += CoordinatesX[i] * 1000 + " ";
	         // Clearing s between axes keeps the X values from being prefixed to the Y string.
	         g.CoordinateX = s; s = "";
	         for (int i =0; i< CoordinatesY.Count;i++)
	            s += CoordinatesY[i] * 1000 + " ";
	         g.CoordinateY = s;s = "";
	         for (int i =0; i< CoordinatesZ.Count;i++)
	            s += CoordinatesZ[i]*1000 + " ";
	         g.CoordinateZ = s;
	         // Each extension component is scaled on its own, so a left extension of (0.5, 0, 0)
	         // becomes 500, 0, 0.
	         g.ExtensionLeftX = ExtensionLeft.X * 1000; g.ExtensionLeftY = ExtensionLeft.Y * 1000; g.ExtensionLeftZ = ExtensionLeft.Z * 1000;
	         g.ExtensionRightX = ExtensionRight.X * 1000; g.ExtensionRightY = ExtensionRight.Y * 1000; g.ExtensionRightZ = ExtensionRight.Z * 1000;
	         g.IsMagnetic = IsMagnetic;
	         s = "";
	         for (int i =0; i< _xl.Count;i++)
	            s += _xl[i]?.ToString() + " ";
	         g.LabelX = s;
	         s = "";
	         for (int i = 0; i < _yl.Count; i++)
	            s += _yl[i]?.ToString() + " ";
	         g.LabelY = s;
	         s = "";
	         for (int i = 0; i < _zl.Count; i++)
	            s += _zl[i]?.ToString() + " ";
	         g.LabelZ = s;
	         g.Name = Name;
	         return g;
	      }
	   }
