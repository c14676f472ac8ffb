/*
 * Defines three model objects: a shape that takes Rhino breps to Tekla, a part placed at a Rhino
 * plane, and an assembly wrapper around one part. TEKLAShape.SendToTekla writes its geometry to a
 * temporary .3dm file, hands that file to Tekla through a macro and then deletes the file.
 * TEKLAItem.GetModelPart builds a Tekla Brep part in a local work plane made from its Location,
 * then restores the global plane.
 */
using System.Collections.Generic;
using Tekla.Structures.Model;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model.UI;
using Rhino.Geometry;

using ZenviNia.Structure;
using MacroBuilder = TeklaMacroBuilder.MacroBuilder;
using System;
using Rhino;
using System.IO;
using Brep = Rhino.Geometry.Brep;
using Point = Tekla.Structures.Geometry3d.Point;
using Plane = Rhino.Geometry.Plane;

namespace ZenviNia.Structure.TEKLA
{
    public class TEKLAShape : StructObj
    {
        /// <summary>
        /// Geometry that exists only in this object; it is added to the Rhino document just for the
        /// export and removed afterwards.
        /// </summary>
        internal List<Brep> Breps = new List<Brep>();
        /// <summary>
        /// Ids of objects already in the active Rhino document; they are selected for the export
        /// but never added or deleted here.
        /// </summary>
        internal List<Guid> RhinoIds = new List<Guid>();

        public TEKLAShape() : base() { }
        public TEKLAShape(string name, List<Brep> breps, List<Guid> rhinoIds) : base()
        {
            this.Name = name;
            this.Breps.AddRange(breps);
            this.RhinoIds.AddRange(rhinoIds);
        }

        internal void SendToTekla()
        {
            // The file is named after the shape and placed in the temp folder, so an existing file
            // with that name is removed first.
            string directory = Path.Combine(Path.GetTempPath(), Name + ".3dm");
            if (File.Exists(directory))
                File.Delete(directory);
            // Clearing the selection first leaves only the shape's own objects selected when the
            // save command runs.
            RhinoDoc.ActiveDoc.Objects.UnselectAll();
            List<Guid> tempBreps = new List<Guid>();
            foreach (Brep b in Breps)
            {
                Guid id = RhinoDoc.ActiveDoc.Objects.AddBrep(b);
                tempBreps.Add(id);
                RhinoDoc.ActiveDoc.Objects.Select(id);
            }
            foreach (Guid id in RhinoIds)
                RhinoDoc.ActiveDoc.Objects.Select(id);
            // The Rhino SaveSmall command is scripted with the temp path; the path is quoted so
            // spaces in it don't split the argument.
            RhinoApp.RunScript("(-_SaveSmall \"" + directory + "\" )", false);
            // The temporary breps are deleted after saving, so the Rhino document ends as it
            // started.
            foreach (Guid id in tempBreps)
                RhinoDoc.ActiveDoc.Objects.Delete(id, true);

            // The macro opens Tekla's Save As callback, supplies the temp file path, and presses
            // the dialog's save and cancel buttons in that order.
            new MacroBuilder()
          .Callback("acmdSaveAs", "", "Save As")
          .FileSelection(new string[] { directory })
          .PushButton("btn_filedialog_save", "Apa_SaveAsDialog")
          .PushButton("btn_save_as_cancel", "Apa_SaveAsDialog")
          .Run();
            // The temp file is removed once Tekla has been driven through the macro.
            File.Delete(directory);
        }
        public override string ToString()
        {
            return Name;
        }
    }

    public class TEKLAItem : TEKLAPart
    {
        /// <summary>
        /// The default WorldXY puts the part at the global origin with global axes.
        /// </summary>
        internal Plane Location = Plane.WorldXY;
        public TEKLAItem() : base() { }
        public TEKLAItem(Guid id, string name, string shapeName, string material, Plane location) : base()
        {
            this.Name = name;
            this.ProfileString = shapeName.ToUpper();
            Guid = id;
            this.MaterialString = material;
            this.Location = location;
        }
        internal override Part GetModelPart(GenerateOptions o)
        {
            Tekla.Structures.Model.Brep brep = new Tekla.Structures.Model.Brep();
            // The global plane is restored first, so the new local plane is built from global
            // coordinates.
            if (!o.TeklaModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane()))
                valleBex.printMessage("Unable to reset TransformationPlane");
            // Rhino coordinates are scaled by 1000, so an origin at (1, 2, 0) becomes the Tekla
            // point (1000, 2000, 0).
            Point3d p = 1000 * Location.Origin;
            Point ol = new Point(p.X, p.Y, p.Z);
            Vector3d xax = Location.XAxis * 1000, yax = Location.YAxis * 1000;
            if (!o.TeklaModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane(ol, new Tekla.Structures.Geometry3d.Vector(xax.X, xax.Y, xax.Z), new Tekla.Structures.Geometry3d.Vector(yax.X, yax.Y, yax.Z))))
                brep.StartPoint = new Point(0, 0, 0);
            // In the local plane the part runs 1000 units along that plane's X axis.
            brep.EndPoint = new Point(1000, 0, 0);
            setPartAttributes(brep);
            brep.Insert();
            ApplyPhaseAndProperties(brep, o);
            InsertBooleans(brep, o);
            // The global plane is restored again so later model calls are not left working in this
            // part's local plane.
            if (!o.TeklaModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane()))
                valleBex.printMessage("Unable to reset TransformationPlane");
            return brep;
        }
        public override string ToString()
        {
            return ProfileString + "; " + Name + "; " + MaterialString;
        }
    }
}

internal class PartAssembly : StructObj
{
    internal Tekla.Structures.Model.Assembly Assembly;
    internal ZenviNia.Ifc.IfcElementAssembly IfcAssembly;
    internal ZenviNia.Structure.TEKLA.TEKLAPart Part;
    internal Tekla.Structures.Identifier TeklaId;

    public PartAssembly() : base() { }
    internal PartAssembly(string name, ZenviNia.Structure.TEKLA.TEKLAPart part) : base(0, name)
    {
        Part = part;
        Guid = System.Guid.NewGuid();
    }
    internal bool IsValid()
    {
        // Always true, so every assembly counts as valid.
        return true;
    }
    public override string ToString()
    {
        return StringResources.LookupString(16853) + Name + StringResources.LookupString(16833) + Guid.ToString();
    }
}
