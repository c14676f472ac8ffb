/*
 * Writes a Rhino plane to Tekla as a control plane. ApplyToModel scales the plane into Tekla units
 * and looks up this object's Guid in the generate options. If the Guid is already mapped, it
 * updates that control plane and calls Modify. Otherwise it inserts a new one tagged with the
 * Guid. The method returns true in both cases.
 */
using System;
using Rhino.Geometry;
using System.Windows.Forms;
using Rhino.Display;
using System.Runtime.InteropServices;
using Grasshopper.Kernel;
using System.Drawing;
using Tekla.Structures.Model;
namespace ZenviNia.Structure.TEKLA
{
	   public class TEKLAControlPlane : TEKLAControlGeometry
	   {
	      internal bool IsMagnetic = false; internal Rhino.Geometry.Plane Plane = Rhino.Geometry.Plane.Unset; internal double XAxisLength = 1, YAxisLength = 1;
	      /// <summary>
	      /// The sy and sz arguments become the X and Y axis lengths.
	      /// </summary>
	      internal TEKLAControlPlane(Rhino.Geometry.Plane p, string n, bool ism, double sy, double sz) : base() { Plane = p; Name = n; IsMagnetic = ism; XAxisLength = sy; YAxisLength = sz; }
	      internal override bool ApplyToModel(TEKLAPart.GenerateOptions _pt)
	      {
	         Guid localID = Guid;
	         string guid = localID.ToString();
	         Tekla.Structures.Model.Plane pl = new Tekla.Structures.Model.Plane();
	         // The origin is scaled by 1000, so (1, 2, 0) becomes (1000, 2000, 0).
	         Point3d org = Plane.Origin * 1000;pl.Origin = new Tekla.Structures.Geometry3d.Point(org.X, org.Y, org.Z);
	         // The axis length and the 1000 factor both scale the vector, so XAxisLength 2 on a
	         // unit X axis gives (2000, 0, 0).
	         Rhino.Geometry.Vector3d vx = 1000 * XAxisLength * Plane.XAxis;pl.AxisX = new Tekla.Structures.Geometry3d.Vector(vx.X, vx.Y, vx.Z);
	         Vector3d vy = YAxisLength * 1000 * Plane.YAxis; pl.AxisY = new Tekla.Structures.Geometry3d.Vector(vy.X, vy.Y, vy.Z);
	         if (_pt.TeklaParts.ControlPlanes.ContainsKey(Guid))
	         {
	            ControlPlane c = _pt.TeklaParts.ControlPlanes[Guid];c.Plane = pl;
	            // An empty name leaves the existing identifier unchanged.
	            if (!string.IsNullOrEmpty(Name)) c.Identifier = new Tekla.Structures.Identifier(Name);
	            c.IsMagnetic = IsMagnetic; c.Modify();
	         }
	         else
	         {
	            ControlPlane c = new ControlPlane();
	            // The new plane gets the Guid string as its "GUID" user property and the Guid as
	            // its identifier.
	            c.SetUserProperty("GUID", guid);
	            c.Plane = pl; c.Identifier = new Tekla.Structures.Identifier(Guid); c.IsMagnetic = IsMagnetic; c.Insert();
	         }
	         return true;
	      }
	   }
}
