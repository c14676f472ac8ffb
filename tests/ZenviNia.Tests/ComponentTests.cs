/*
 * Checks that the non-beam model components register their objects once in the shared model store,
 * scaled to a thousandth of their millimetre inputs, and keep one entry when solved again. Some
 * tests solve a whole document with NewSolution, others solve a single component. The rebar and
 * control-circle tests go further: they reset the in-memory Tekla model and push the result into
 * it to check what arrives there. Part makes bare named beams, so the assembly, connection and
 * attribute components can be fed parts without sections or axes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Xunit;
using ZenviNia.GH;
using ZenviNia.GH.Structure;
using ZenviNia.Structure.TEKLA;

public class ComponentTests
{
    [Fact]
    public void SingleRebarIsRegisteredInModelUnitsWithItsHooksOncePerSolve()
    {
        RhinoDoc.ActiveDoc = new RhinoDoc();
        Grasshopper.Kernel.GH_Document doc = new Grasshopper.Kernel.GH_Document();
        ggCreateRebarHook hook = Gh.Add(new ggCreateRebarHook(), doc);
        // The hook shape is given by its enum name, and the same HOOK_135_DEGREES value is later
        // read from the rebar generated in Tekla.
        Gh.Set(hook, 0, "HOOK_135_DEGREES");
        ggCreateSingleRebar bar = Gh.Add(new ggCreateSingleRebar(), doc);
        Gh.Set(bar, 0, "B1");
        Gh.Set(bar, 1, 16);
        Gh.Set(bar, 2, "B500");
        Gh.Set(bar, 3, new Line(new Point3d(0, 0, 0), new Point3d(2000, 0, 0)));
        // Only the start hook is wired, so the asserts expect a StartHook and no EndHook.
        bar.Params.Input[5].AddSource(hook.Params.Output[0]);
        doc.NewSolution(true);

        TEKLASingleBar rebar = (TEKLASingleBar)((GH_StructObj)Gh.Out(bar, 0).Single()).Value;
        // The 2000 mm line end arrives as 2.
        Assert.Equal(new Point3d(2, 0, 0), rebar.Segment.To);
        Assert.NotNull(rebar.StartHook);
        Assert.Null(rebar.EndHook);
        // Assert.Same shows that the store holds this very object under its ID.
        Assert.Same(rebar, ModelStore.Model.Data.SingleBars.getByID(rebar.ID));
        // Generated into Tekla (behind the bake's checks), the bar keeps the picked hook shape.
        Tekla.Structures.Model.InMemoryModel.Reset();
        Tekla.Structures.Model.Model model = new Tekla.Structures.Model.Model();
        // CreateRebar must report success, and the model must then hold at least one SINGLEREBAR
        // object; the first one found is checked.
        Assert.True(rebar.CreateRebar(model));
        Tekla.Structures.Model.ModelObjectEnumerator bars = model.GetModelObjectSelector().GetAllObjectsWithType(Tekla.Structures.Model.ModelObject.ModelObjectEnum.SINGLEREBAR);
        Assert.True(bars.MoveNext());
        Assert.Equal(Tekla.Structures.Model.RebarHookData.RebarHookShapeEnum.HOOK_135_DEGREES, ((Tekla.Structures.Model.SingleRebar)bars.Current).StartHook.Shape);
        // Taken after the first solve, so the re-solve below must leave the count unchanged.
        int count = ModelStore.Model.Data.SingleBars.Count;
        doc.NewSolution(true);
        Assert.Equal(count, ModelStore.Model.Data.SingleBars.Count);

        // Without a line nothing is built.
        Gh.Set(bar, 3);
        doc.NewSolution(true);
        Assert.Empty(Gh.Out(bar, 0));
        // Removing the line also drops the bar registered earlier, leaving one fewer than before.
        Assert.Equal(count - 1, ModelStore.Model.Data.SingleBars.Count);
    }

    /// <summary>
    /// A named Single: it throws when zero or several items match, so using it also asserts that a
    /// name is unique.
    /// </summary>
    static T Only<T>(IEnumerable<T> items) => items.Single();
    /// <summary>
    /// Wraps a new TEKLABeam, built with argument 0 and the given name, in a GH_Part; it has no
    /// section or axis set.
    /// </summary>
    static GH_Part Part(string name) => new GH_Part(new TEKLABeam(0) { Name = name });

    [Fact]
    public void ItemShapeRegistersItsShapeAndAnItemOncePerSolve()
    {
        RhinoDoc.ActiveDoc = new RhinoDoc();
        ggCreateItemShape shape = Gh.Add(new ggCreateItemShape());
        // The closed outline is a right triangle with legs of 100 and 200, made into one planar
        // Brep.
        Brep box = Brep.CreatePlanarBreps(new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(100, 0, 0), new Point3d(100, 200, 0), new Point3d(0, 0, 0) }), 0.001)[0];
        Gh.Set(shape, 0, "abc-shape");
        Gh.Set(shape, 1, "It1");
        Gh.Set(shape, 2, new GH_Brep(box));
        Gh.Solve(shape);
        // Given as "abc-shape" but found as "ABC-SHAPE", so the shape's name is upper-cased, while
        // the item keeps "It1" exactly as given.
        TEKLAShape s = Only(ModelStore.Model.Data.Shapes.Where(x => x.Name == "ABC-SHAPE"));
        Assert.Single(s.Breps);
        Assert.Single(ModelStore.Model.Data.TeklaItems, i => i.Name == "It1");
        // A second solve must leave one shape and one item, not two of each.
        Gh.Solve(shape);
        Assert.Single(ModelStore.Model.Data.Shapes, x => x.Name == "ABC-SHAPE");
        Assert.Single(ModelStore.Model.Data.TeklaItems, i => i.Name == "It1");
    }

    [Fact]
    public void ItemIsPlacedInModelUnits()
    {
        RhinoDoc.ActiveDoc = new RhinoDoc();
        ggCreateItem item = Gh.Add(new ggCreateItem());
        Gh.Set(item, 0, "SHAPE1");
        Gh.Set(item, 1, "Item7");
        Gh.Set(item, 3, new Plane(new Point3d(1000, 2000, 0), Vector3d.ZAxis));
        Gh.Solve(item);
        TEKLAItem placed = Only(ModelStore.Model.Data.TeklaItems.Where(i => i.Name == "Item7"));
        // The plane origin (1000, 2000, 0) in millimetres arrives as (1, 2, 0).
        Assert.Equal(new Point3d(1, 2, 0), placed.Location.Origin);
        Gh.Solve(item);
        Assert.Single(ModelStore.Model.Data.TeklaItems, i => i.Name == "Item7");
        // Its component id is a hidden string, empty here.
        Assert.Throws<FormatException>(() => item.ComponentGuid);
    }

    [Fact]
    public void ControlGeometryIsRegisteredInModelUnitsWithStableIds()
    {
        RhinoDoc.ActiveDoc = new RhinoDoc();
        GH_Document doc = new GH_Document();
        ggCreateNode node = Gh.Add(new ggCreateNode(), doc);
        Gh.Set(node, 0, new Point3d(1000, 500, 250));
        ggCreateLine line = Gh.Add(new ggCreateLine(), doc);
        Gh.Set(line, 0, new Line(new Point3d(0, 0, 0), new Point3d(3000, 0, 0)));
        // The line's 200 mm extension is stored as 0.2.
        Gh.Set(line, 3, 200.0);
        ggCreateCircle circle = Gh.Add(new ggCreateCircle(), doc);
        Gh.Set(circle, 0, new Circle(Plane.WorldXY, 500));
        Gh.Set(circle, 2, 100.0);
        ggCreatePlane plane = Gh.Add(new ggCreatePlane(), doc);
        Gh.Set(plane, 0, Plane.WorldXY);
        // The plane's 2000 at input 2 is stored as an X-axis length of 2.
        Gh.Set(plane, 2, 2000.0);
        doc.NewSolution(true);
        int count = ModelStore.Model.Data.ControlGeometries.Count;
        // Found by exact equality at (1, 0.5, 0.25), a thousandth of the given (1000, 500, 250).
        TeklaControlPoint point = ModelStore.Model.Data.ControlGeometries.OfType<TeklaControlPoint>().Single(p => p.Location == new Point3d(1, 0.5, 0.25));
        TEKLAControlLine cl = ModelStore.Model.Data.ControlGeometries.OfType<TEKLAControlLine>().Single(l => l.Line.Length == 3);
        Assert.Equal(0.2, cl.Extension, 9);
        TEKLAControlCircle cc = ModelStore.Model.Data.ControlGeometries.OfType<TEKLAControlCircle>().Single(c => c.Circle.Radius == 0.5);
        // Sent to Tekla, the circle's extension is in millimetres like the line's.
        Tekla.Structures.Model.InMemoryModel.Reset();
        Tekla.Structures.Model.Model model = new Tekla.Structures.Model.Model();
        // Applied with a 1e-5 tolerance into a freshly reset model, so the first CONTROL_CIRCLE
        // found is this circle.
        Assert.True(cc.ApplyToModel(new TEKLAPart.GenerateOptions(model, false, 1e-5)));
        Tekla.Structures.Model.ModelObjectEnumerator circles = model.GetModelObjectSelector().GetAllObjectsWithType(Tekla.Structures.Model.ModelObject.ModelObjectEnum.CONTROL_CIRCLE);
        Assert.True(circles.MoveNext());
        // 100 is the millimetre value given at the circle's input 2, whereas the store keeps the
        // line's extension as 0.2.
        Assert.Equal(100, ((Tekla.Structures.Model.ControlCircle)circles.Current).Extension, 9);
        Assert.Single(ModelStore.Model.Data.ControlGeometries.OfType<TEKLAControlPlane>(), p => p.XAxisLength == 2);
        // Captured so the re-solve can show that the point keeps its Guid instead of being
        // recreated.
        Guid id = point.Guid;
        doc.NewSolution(true);
        Assert.Equal(count, ModelStore.Model.Data.ControlGeometries.Count);
        Assert.Equal(id, ModelStore.Model.Data.ControlGeometries.OfType<TeklaControlPoint>().Single(p => p.Location == new Point3d(1, 0.5, 0.25)).Guid);
        // An invalid line gives nothing.
        Gh.Set(line, 0, new Line(Point3d.Origin, Point3d.Origin));
        doc.NewSolution(true);
        Assert.Empty(Gh.Out(line, 0));
        // The zero-length line produces no output and removes its earlier control line from the
        // store.
        Assert.Equal(count - 1, ModelStore.Model.Data.ControlGeometries.Count);
    }

    [Fact]
    public void PlanarBoltGroupIsLaidOutInModelUnits()
    {
        RhinoDoc.ActiveDoc = new RhinoDoc();
        ggCreateTeklaBoltXY bolts = Gh.Add(new ggCreateTeklaBoltXY());
        Gh.Set(bolts, 0, Plane.WorldXY);
        // Both points lie in the WorldXY plane, so the group's 2D points are their X and Y scaled:
        // (100, 100) gives (0.1, 0.1).
        Gh.Set(bolts, 1, new Point3d(100, 100, 0), new Point3d(200, 100, 0));
        Gh.Set(bolts, 2, new GH_BoltArrangement());
        Gh.Set(bolts, 6, false);
        Gh.Solve(bolts);
        PlanarBoltGroup group = (PlanarBoltGroup)((GH_BoltGroup)Gh.Out(bolts, 0).Single()).Value;
        Assert.Equal(new[] { new Point2d(0.1, 0.1), new Point2d(0.2, 0.1) }, group.Points);
    }

    [Fact]
    public void AssemblyLinksItsPartsAndIsRegisteredOnce()
    {
        ggCreateAssembly assembly = Gh.Add(new ggCreateAssembly());
        GH_Part main = Part("M1"), other = Part("S1");
        Gh.Set(assembly, 0, "ASM1");
        // The first part listed becomes the assembly's main Part, and the second is checked to
        // link back to the assembly.
        Gh.Set(assembly, 1, main, other);
        Gh.Solve(assembly);
        PartAssembly pa = Only(ModelStore.Model.Data.Items.Where(a => a.Name == "ASM1"));
        Assert.Same(main.Value, pa.Part);
        Assert.Same(pa, other.Value.AssemblyLink);
        Gh.Solve(assembly);
        Assert.Single(ModelStore.Model.Data.Items, a => a.Name == "ASM1");
    }

    [Fact]
    public void ConnectionJoinsPrimaryAndSecondaryPartsOncePerSolve()
    {
        ggConnection connection = Gh.Add(new ggConnection());
        GH_Part primary = Part("COL"), secondary = Part("BM");
        Gh.Set(connection, 0, primary);
        Gh.Set(connection, 1, secondary);
        Gh.Set(connection, 2, "End plate");
        Gh.Set(connection, 3, 144);
        Gh.Solve(connection);
        TEKLAConnection c = Only(ModelStore.Model.Data.Connections.Where(x => x.Name == "End plate"));
        Assert.Equal(144, c.Number);
        Assert.Same(primary.Value, c.PrimaryPart);
        Assert.Equal(new[] { secondary.Value }, c.SecondaryParts);
        // The Guid is kept so the re-solve can show the connection is updated in place rather than
        // replaced.
        Guid guid = c.Guid;
        Gh.Solve(connection);
        Assert.Equal(guid, Only(ModelStore.Model.Data.Connections.Where(x => x.Name == "End plate")).Guid);
    }

    [Fact]
    public void PhaseIsFiledUnderItsNumber()
    {
        ggCreateTeklaPhase phase = Gh.Add(new ggCreateTeklaPhase());
        Gh.Set(phase, 0, 7);
        Gh.Set(phase, 1, "Roofing");
        Gh.Set(phase, 2, "first lift");
        Gh.Solve(phase);
        // The phase is looked up by its number, 7, not by its name.
        TEKLAPhase p = ModelStore.Model.Data.Phases.getByID(7);
        Assert.Equal("Roofing", p.Name);
        Assert.Same(p, ((GH_TeklaPhase)Gh.Out(phase, 0).Single()).Value);
        Gh.Solve(phase);
        Assert.Single(ModelStore.Model.Data.Phases, x => x.Name == "Roofing");
        // Renumbered, the phase leaves its old slot.
        Gh.Set(phase, 0, 8);
        Gh.Solve(phase);
        // After renumbering to 8, slot 7 is empty and there is still only one "Roofing" phase.
        Assert.Null(ModelStore.Model.Data.Phases.getByID(7));
        Assert.Single(ModelStore.Model.Data.Phases, x => x.Name == "Roofing");
    }

    [Fact]
    public void NumberingSeriesAndUserAttributesCarryTheirValues()
    {
        ggCreateTeklaNumberingSeries series = Gh.Add(new ggCreateTeklaNumberingSeries());
        Gh.Set(series, 0, "B");
        Gh.Set(series, 1, 100);
        Gh.Solve(series);
        Tekla.Structures.Model.NumberingSeries ns = ((GH_TeklaNumberingSeries)Gh.Out(series, 0).Single()).Value;
        // Prefix and start number are compared together as one tuple.
        Assert.Equal(("B", 100), (ns.Prefix, ns.StartNumber));

        GH_Component[] attributes = { new ggCreateTeklaUserAttributeInt(), new ggCreateTeklaUserAttributeNumber(), new ggCreateTeklaUserAttributeString() };
        // One value per component, in the same order: an int, a double and a string.
        object[] values = { 42, 12.5, "hello" };
        for (int i = 0; i < attributes.Length; i++)
        {
            Gh.Add(attributes[i]);
            Gh.Set(attributes[i], 0, "FIELD");
            Gh.Set(attributes[i], 1, values[i]);
            Gh.Solve(attributes[i]);
            TEKLAUserProperty up = ((GH_TeklaUserProperty)Gh.Out(attributes[i], 0).Single()).Value;
            Assert.Equal("FIELD", up.PropertyName);
            // An empty name gives no attribute.
            Gh.Set(attributes[i], 0, "");
            Gh.Solve(attributes[i]);
            Assert.Empty(Gh.Out(attributes[i], 0));
        }
    }

    [Fact]
    public void ObsoleteAttributeComponentsAttachToThePartAndTakeItOffAgain()
    {
        // These obsolete variants take a part at input 0 and attach the attribute directly to that
        // part's UserProperties.
        GH_Component[] attributes = { new ggCreateTeklaUserAttributeInt_OBSOLETE(), new ggCreateTeklaUserAttributeNumber_OBSOLETE(), new ggCreateTeklaUserAttributeString_OBSOLETE() };
        object[] values = { 7, 2.5, "x" };
        for (int i = 0; i < attributes.Length; i++)
        {
            GH_Part part = Part("B1");
            // Each component gets its own document and its own part, so each removal affects only
            // its own attribute.
            GH_Document doc = new GH_Document();
            Gh.Add(attributes[i], doc);
            Gh.Set(attributes[i], 0, part);
            Gh.Set(attributes[i], 1, "UDA");
            Gh.Set(attributes[i], 2, values[i]);
            doc.NewSolution(true);
            Assert.Single(part.Value.UserProperties, u => u.PropertyName == "UDA");
            doc.NewSolution(true);
            // A second solve must not add a second "UDA" entry.
            Assert.Single(part.Value.UserProperties, u => u.PropertyName == "UDA");
            // Removing the component from its document takes the attribute back off the part.
            doc.RemoveObject(attributes[i], false);
            Assert.Empty(part.Value.UserProperties);
        }
    }
}
