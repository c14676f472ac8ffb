/*
 * Checks the components that recover a section from solid geometry, given either a Brep or the id
 * of an object in the active Rhino document. Test solids come either from sweeping a catalogue
 * section through the beam component, or from rectangles built by Rect that are extruded and
 * joined. Each test also passes an id that matches no object, to check the error it reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Xunit;
using ZenviNia.GH.Structure;

public class ReverseEngineerTests
{
    /// <summary>
    /// A closed w by h rectangle in the plane X = x, centred on the X axis, with its first point
    /// repeated at the end.
    /// </summary>
    static PolylineCurve Rect(double x, double w, double h) => new PolylineCurve(new[] { new Point3d(x, -w / 2, -h / 2), new Point3d(x, w / 2, -h / 2), new Point3d(x, w / 2, h / 2), new Point3d(x, -w / 2, h / 2), new Point3d(x, -w / 2, -h / 2) });

    /// <summary>
    /// Sweeps the named section in S355 along a 3000 mm X-axis line in its own document and returns
    /// the part's Brep; the caller must have set RhinoDoc.ActiveDoc first.
    /// </summary>
    static Brep SweptSection(string profile)
    {
        GH_Document doc = new GH_Document();
        ggCreateProfileBeam section = Gh.Add(new ggCreateProfileBeam(), doc);
        Gh.Set(section, 0, profile);
        Gh.Set(section, 1, "S355");
        ggCreateBeam beam = Gh.Add(new ggCreateBeam(), doc);
        beam.Params.Input[0].AddSource(section.Params.Output[0]);
        Gh.Set(beam, 1, new LineCurve(new Point3d(0, 0, 0), new Point3d(3000, 0, 0)));
        doc.NewSolution(true);
        return ((GH_Part)Gh.Out(beam, 0).Single()).Value.GetBrep(true);
    }

    [Fact]
    public void ISectionBrepOrItsIdGivesTheCatalogueSectionAxisAndDirection()
    {
        RhinoDoc.ActiveDoc = new RhinoDoc();
        Brep brep = SweptSection("HEA200");
        GH_Document doc = new GH_Document();
        BrepReverseEngineer fromBrep = Gh.Add(new BrepReverseEngineer(), doc), fromId = Gh.Add(new BrepReverseEngineer(), doc), unknown = Gh.Add(new BrepReverseEngineer(), doc);
        Gh.Set(fromBrep, 1, new GH_Brep(brep));
        // The same Brep is added to the document under the object name "C1", and its returned id
        // is passed instead of the geometry.
        Gh.Set(fromId, 1, new GH_Guid(RhinoDoc.ActiveDoc.Objects.AddBrep(brep, new Rhino.DocObjects.ObjectAttributes { Name = "C1" })));
        // A fresh Guid as text, which no document object can have.
        Gh.Set(unknown, 1, Guid.NewGuid().ToString());
        doc.NewSolution(true);
        foreach (BrepReverseEngineer re in new[] { fromBrep, fromId })
        {
            Assert.Equal("HEA200", ((GH_String)Gh.Out(re, 0).Single()).Value);
            Curve axis = ((GH_Curve)Gh.Out(re, 1).Single()).Value;
            Assert.Equal(3000, axis.GetLength(), 3);
            // The recovered axis is 3000 long and starts on the X axis, where Y and Z are both
            // zero.
            Assert.Equal(0, Math.Abs(axis.PointAtStart.Y) + Math.Abs(axis.PointAtStart.Z), 3);
            // Output 2 is a direction whose Z part is ±1, whichever way it points.
            Assert.Equal(1, Math.Abs(((GH_Vector)Gh.Out(re, 2).Single()).Value.Z), 6);
        }
        // Only the id input has a document object, so only it can report the name "C1".
        Assert.Equal("C1", ((GH_String)Gh.Out(fromId, 3).Single()).Value);
        Assert.Contains(Gh.Errors(unknown), m => m.StartsWith("No object found in current active Rhino document"));
    }

    [Fact]
    public void TubeAndFlatBarIdsGiveTheirSizes()
    {
        RhinoDoc.ActiveDoc = new RhinoDoc();
        Vector3d along = new Vector3d(2000, 0, 0);
        // Outer 200×100 and inner 180×80 walls are extruded 2000 along X.
        List<Brep> pieces = new List<Brep> { Surface.CreateExtrusion(Rect(0, 200, 100), along).ToBrep(), Surface.CreateExtrusion(Rect(0, 180, 80), along).ToBrep() };
        // The inner wall is flipped so that its normals face into the hollow once it is joined
        // with the outer wall.
        pieces[1].Flip();
        // Planar faces between the two rectangles close the tube at X = 0 and at X = 2000.
        pieces.AddRange(Brep.CreatePlanarBreps(new Curve[] { Rect(0, 200, 100), Rect(0, 180, 80) }, 0.001));
        pieces.AddRange(Brep.CreatePlanarBreps(new Curve[] { Rect(2000, 200, 100), Rect(2000, 180, 80) }, 0.001));
        Guid tubeId = RhinoDoc.ActiveDoc.Objects.AddBrep(Brep.JoinBreps(pieces, 0.001)[0]);
        // The same tube with its inner faces first, where the first pair's wall search misses them.
        Guid innerFirstId = RhinoDoc.ActiveDoc.Objects.AddBrep(Brep.JoinBreps(new[] { pieces[1], pieces[0] }.Concat(pieces.Skip(2)), 0.001)[0]);
        // A flat bar 200 by 12, extruded 2000 along X and capped.
        Guid barId = RhinoDoc.ActiveDoc.Objects.AddBrep(Surface.CreateExtrusion(Rect(0, 200, 12), along).ToBrep().CapPlanarHoles(0.001));
        GH_Document doc = new GH_Document();
        BrepReverseEngineerRHS rhs = Gh.Add(new BrepReverseEngineerRHS(), doc), innerFirst = Gh.Add(new BrepReverseEngineerRHS(), doc), none = Gh.Add(new BrepReverseEngineerRHS(), doc);
        Gh.Set(rhs, 0, tubeId.ToString());
        Gh.Set(innerFirst, 0, innerFirstId.ToString());
        Gh.Set(none, 0, Guid.NewGuid().ToString());
        BrepReverseEngineerOP op = Gh.Add(new BrepReverseEngineerOP(), doc);
        Gh.Set(op, 0, barId.ToString());
        Gh.Set(op, 1, 1000.0);
        doc.NewSolution(true);
        foreach (BrepReverseEngineerRHS tube in new[] { rhs, innerFirst })
        {
            Assert.Equal(new[] { 200, 100 }, new[] { 0, 1 }.Select(i => ((GH_Integer)Gh.Out(tube, i).Single()).Value));
            // The wall thickness 10 is half the gap between the walls: (200 − 180) / 2, which also
            // equals (100 − 80) / 2.
            Assert.Equal(10, ((GH_Number)Gh.Out(tube, 2).Single()).Value, 6);
        }
        // The flat bar gives its 200 width and 12 thickness as integers at outputs 0 and 1.
        Assert.Equal(new[] { 200, 12 }, new[] { 0, 1 }.Select(i => ((GH_Integer)Gh.Out(op, i).Single()).Value));
        Assert.Empty(Gh.Out(none, 0));
        Assert.Contains(Gh.Errors(none), m => m.StartsWith("Failed to find rhino object with id"));
    }
}
