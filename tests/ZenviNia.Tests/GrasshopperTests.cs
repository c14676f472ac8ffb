/*
 * Exercises the plug-in inside Grasshopper. It covers loading the assembly the way the host does,
 * keeping one structure model per open document in ModelStore, enum picker parameters and the
 * older archive layouts they read, a component keeping its generated ids across solves and files,
 * and the menu and double-click switches of the bake components. Tests that register documents
 * with Grasshopper.Instances.DocumentServer remove them again at the end, because that server is
 * shared by every test. The bake switches are static fields, so a change made through one
 * component's menu is seen by every instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Xunit;
using ZenviNia.GH;
using ZenviNia.GH.Structure;

public class GrasshopperTests
{
    /// <summary>
    /// Builds a fresh menu, lets the object append its items, and returns the first item with that
    /// exact text. First throws if the text is missing, so a renamed menu entry fails the calling
    /// test.
    /// </summary>
    static ToolStripMenuItem MenuItem(IGH_DocumentObject obj, string text)
    {
        ContextMenuStrip menu = new ContextMenuStrip();
        obj.AppendMenuItems(menu);
        return menu.Items.OfType<ToolStripMenuItem>().First(i => i.Text == text);
    }

    [Fact]
    public void AssemblyLoadsAsGrasshopperLoadsIt()
    {
        // GrasshopperHost.Load is given the file of the assembly that holds GHBanner. It reports
        // that assembly's info, loading instruction, created objects and the types that failed.
        ZenviNia.Example.GrasshopperHost host = ZenviNia.Example.GrasshopperHost.Load(typeof(GHBanner).Assembly.Location);
        Assert.Equal("ZenviNia", host.Info.Name);
        Assert.Equal("25.519.8.2025", host.Info.Version);
        Assert.Equal(GH_LoadingInstruction.Proceed, host.Loading);
        // Instance hands back one shared object on every read.
        Assert.Same(valroLixAssemblyPriority.Instance, valroLixAssemblyPriority.Instance);
        Assert.NotNull(valroLixAssemblyPriority.Instance);
        Assert.Contains(host.Objects, o => o is GH_GGBakeStructure);
        Assert.Contains(host.Objects, o => o is GH_GGBakeIFC);
        Assert.Contains(host.Objects, o => o is ParameterTeklaWeldContour);
        // Classes whose id is a hidden string, empty here, can't be registered; nothing else fails.
        Assert.Contains(host.Failures, f => f.StartsWith("ZenviNia.GH.Structure.ParamGHPart: FormatException"));
        // Every failure, not only the one above, must be a FormatException.
        Assert.All(host.Failures, f => Assert.Contains(": FormatException:", f));
    }

    [Fact]
    public void EachOpenDocumentGetsItsOwnModel()
    {
        // PriorityLoad runs before any document is added. The checks below rely on
        // ModelStore.Model switching as documents are added and solved.
        new valroLixAssemblyPriority().PriorityLoad();
        GH_Document first = new GH_Document(), second = new GH_Document();
        Grasshopper.Instances.DocumentServer.AddDocument(first);
        // Adding a document makes ModelStore.Model a different model, and solving the first
        // document brings its own model back.
        ZenviNia.Structure.StructureModel firstModel = ModelStore.Model;
        Grasshopper.Instances.DocumentServer.AddDocument(second);
        Assert.NotSame(firstModel, ModelStore.Model);
        first.NewSolution(false);
        Assert.Same(firstModel, ModelStore.Model);
        Grasshopper.Instances.DocumentServer.RemoveDocument(first);
        Grasshopper.Instances.DocumentServer.RemoveDocument(second);
    }

    [Fact]
    public void ChangingAnInputInOneDocumentLeavesTheOtherDocumentsModelAlone()
    {
        Rhino.RhinoDoc.ActiveDoc = new Rhino.RhinoDoc();
        new valroLixAssemblyPriority().PriorityLoad();
        // The canvas is pointed at each document before its input changes, as when a user switches
        // between open documents.
        GH_Canvas canvas = new GH_Canvas();
        GH_Document first = new GH_Document(), second = new GH_Document();
        Grasshopper.Instances.DocumentServer.AddDocument(first);
        Grasshopper.Instances.DocumentServer.AddDocument(second);
        ggCreateNode inFirst = Gh.Add(new ggCreateNode(), first), inSecond = Gh.Add(new ggCreateNode(), second);
        canvas.Document = first;
        // Input points are in document units, and the model stores them at a thousandth, so 1000,
        // 2000 and 3000 become 1, 2 and 3.
        Gh.Set(inFirst, 0, new Rhino.Geometry.Point3d(1000, 0, 0));
        first.NewSolution(false);
        ZenviNia.Structure.StructureModel firstModel = ModelStore.Model;
        canvas.Document = second;
        Gh.Set(inSecond, 0, new Rhino.Geometry.Point3d(2000, 0, 0));
        second.NewSolution(false);
        ZenviNia.Structure.StructureModel secondModel = ModelStore.Model;
        canvas.Document = first;
        Gh.Set(inFirst, 0, new Rhino.Geometry.Point3d(3000, 0, 0));
        first.NewSolution(false);
        // Single shows that re-solving the first document replaced its control point rather than
        // adding one. The second model still holds the point from its own solve.
        Assert.Equal(new Rhino.Geometry.Point3d(3, 0, 0), firstModel.Data.ControlGeometries.OfType<ZenviNia.Structure.TEKLA.TeklaControlPoint>().Single().Location);
        Assert.Equal(new Rhino.Geometry.Point3d(2, 0, 0), secondModel.Data.ControlGeometries.OfType<ZenviNia.Structure.TEKLA.TeklaControlPoint>().Single().Location);
        Grasshopper.Instances.DocumentServer.RemoveDocument(first);
        Grasshopper.Instances.DocumentServer.RemoveDocument(second);
    }

    [Fact]
    public void EnumPickerOffersNamedValuesAndHandsOnTheChosenOne()
    {
        ParameterTeklaWeldContour picker = new ParameterTeklaWeldContour();
        // The picker is given the names of the WeldContour values.
        valroLixBasic.AddIndexedNamedValues(picker, Enum.GetNames(typeof(ZenviNia.Structure.TEKLA.TEKLAWeldLineProperties.WeldContour)));
        Grasshopper.Kernel.Parameters.Param_Integer downstream = new Grasshopper.Kernel.Parameters.Param_Integer();
        GH_Document doc = new GH_Document();
        doc.AddObject(picker, false);
        doc.AddObject(downstream, false);
        downstream.AddSource(picker);
        // The lower-case text still matches the name CONVEX, so matching ignores case. The
        // downstream integer parameter receives the enum's integer value.
        picker.SetPersistentData("convex");
        doc.NewSolution(true);
        Assert.Equal((int)ZenviNia.Structure.TEKLA.TEKLAWeldLineProperties.WeldContour.CONVEX, downstream.VolatileData.AllData(true).OfType<GH_Integer>().Single().Value);
    }

    [Fact]
    public void EnumPickerReadsItsLegacyChunks()
    {
        // This layout keeps the name in a 'value' chunk under 'PARAM'. Read turns the stored name
        // into the integer the picker holds.
        GH_Chunk root = new GH_Archive().GetRootNode;
        GH_IWriter param = root.CreateChunk("PARAM");
        param.CreateChunk("value").SetString("WeldContour", "CONCAVE");
        ParameterTeklaWeldContour fromParam = new ParameterTeklaWeldContour();
        Assert.True(fromParam.Read(root));
        Assert.Equal(3, fromParam.PersistentData.AllData(true).OfType<GH_Integer>().Single().Value);

        GH_Chunk root2 = new GH_Archive().GetRootNode;
        // This layout stores a data tree under 'ISchemaSurface': one branch at path {0} with two
        // items, each a WeldContour chunk holding a name.
        GH_IWriter surface = root2.CreateChunk("ISchemaSurface");
        surface.SetInt32("Count", 1);
        GH_IWriter branch = surface.CreateChunk("Branch", 0);
        branch.SetString("Path", "{0}");
        branch.SetInt32("Count", 2);
        branch.CreateChunk("item", 0).CreateChunk("WeldContour").SetString("WeldContour", "FLUSH");
        // An unknown name gives a null item in its slot instead of being dropped, so the item
        // indices stay aligned with the file.
        branch.CreateChunk("item", 1).CreateChunk("WeldContour").SetString("WeldContour", "SQUIGGLY");
        ParameterTeklaWeldContour fromSurface = new ParameterTeklaWeldContour();
        fromSurface.Read(root2);
        List<GH_Integer> values = fromSurface.PersistentData.get_Branch(new Grasshopper.Kernel.Data.GH_Path(0)).Cast<GH_Integer>().ToList();
        Assert.Equal(1, values[0].Value);
        Assert.Null(values[1]);
    }

    /// <summary>
    /// A minimal ggGuidComp whose output is n id strings, where n is the integer input. It makes
    /// one getGuid call per item, in order.
    /// </summary>
    class GuidUser : ggGuidComp
    {
        public GuidUser() : base("Guid user", "G", "", "Test", "Test") { }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int n = 0;
            DA.GetData(0, ref n);
            DA.SetDataList(0, Enumerable.Range(0, n).Select(i => getGuid().ToString()));
        }
        /// <summary>
        /// Each component type needs a fixed id of its own.
        /// </summary>
        public override Guid ComponentGuid => new Guid("3c1a52d5-6c09-4f3b-9f43-3b2b6a8f1d10");
    }

    [Fact]
    public void GuidComponentKeepsItsIdsAcrossSolvesAndFiles()
    {
        GH_Document doc = new GH_Document();
        GuidUser comp = new GuidUser();
        doc.AddObject(comp, false);
        ((Grasshopper.Kernel.Parameters.Param_Integer)comp.Params.Input[0]).SetPersistentData(3);
        doc.NewSolution(true);
        List<string> first = comp.Params.Output[0].VolatileData.AllData(true).Select(g => g.ToString()).ToList();
        // When every stored id is produced again, nothing is left over.
        Assert.Empty(comp.GetUsedGuids());
        doc.NewSolution(true);
        // A second solve hands out the same three ids, not new ones.
        Assert.Equal(first, comp.Params.Output[0].VolatileData.AllData(true).Select(g => g.ToString()));

        // Fewer objects: the guid no longer made is handed to the bake as redundant.
        ((Grasshopper.Kernel.Parameters.Param_Integer)comp.Params.Input[0]).SetPersistentData(2);
        doc.NewSolution(true);
        Assert.Equal(new[] { first[2] }, comp.GetUsedGuids().Select(g => g.ToString()));

        // Writing to a .ghx file and reading it into a fresh component in a new document shows
        // that the ids are stored with the component.
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ghx");
        GH_Archive archive = new GH_Archive();
        archive.AppendObject(comp, "Comp");
        Assert.True(archive.WriteToFile(file, true, false));
        GH_Archive read = new GH_Archive();
        Assert.True(read.ReadFromFile(file));
        GuidUser copy = new GuidUser();
        GH_Document doc2 = new GH_Document();
        read.ExtractObject(copy, "Comp");
        doc2.AddObject(copy, false);
        ((Grasshopper.Kernel.Parameters.Param_Integer)copy.Params.Input[0]).SetPersistentData(3);
        doc2.NewSolution(true);
        // With the count back at three, the copy gives the same ids, including the one left over
        // at two.
        Assert.Equal(first, copy.Params.Output[0].VolatileData.AllData(true).Select(g => g.ToString()));
        File.Delete(file);
    }

    [Fact]
    public void BakeSwitchMenuAndDoubleClickReachTheBake()
    {
        GH_Document doc = new GH_Document();
        GH_GGBakeStructure bake = new GH_GGBakeStructure();
        doc.AddObject(bake, false);
        // On this machine the bake stops at the Tekla environment check, which asks Windows for the
        // process owner: reaching it shows the bake was started.
        Exception fromMenu = Record.Exception(() => MenuItem(bake, "Bake Structure").PerformClick());
        // Only the stack trace is checked: whatever exception ends the bake, reaching bakeToTekla
        // is enough.
        Assert.Contains("bakeToTekla", fromMenu.StackTrace);
        RectangleF box = bake.Attributes.Bounds;
        // A double-click at the centre of the component's bounds must start the same bake as the
        // menu item.
        Exception fromClick = Record.Exception(() => bake.Attributes.RespondToMouseDoubleClick(null, new GH_CanvasMouseEvent(MouseButtons.Left, new PointF(box.X + box.Width / 2, box.Y + box.Height / 2))));
        Assert.Contains("bakeToTekla", fromClick.StackTrace);
    }

    [Fact]
    public void BakeSwitchOptionsAreWrittenAndReadBack()
    {
        GH_GGBakeStructure bake = new GH_GGBakeStructure();
        new GH_Document().AddObject(bake, false);
        // The switches are static, so their starting values are kept to compare against.
        bool arcs = GH_GGBakeStructure.bakeArcs, update = GH_GGBakeStructure.overwriteExisting;
        MenuItem(bake, "Bake as extrusions (in Construction Plane)").PerformClick();
        MenuItem(bake, "Update Existing Elements").PerformClick();
        Assert.NotEqual(arcs, GH_GGBakeStructure.bakeArcs);
        GH_Archive archive = new GH_Archive();
        archive.AppendObject(bake, "Bake");
        // The originals are put back before extracting, so the flipped values can only come from
        // the archive.
        GH_GGBakeStructure.bakeArcs = arcs;
        GH_GGBakeStructure.overwriteExisting = update;
        archive.ExtractObject(new GH_GGBakeStructure(), "Bake");
        Assert.Equal(!arcs, GH_GGBakeStructure.bakeArcs);
        Assert.Equal(!update, GH_GGBakeStructure.overwriteExisting);
    }

    [Fact]
    public void IfcSwitchTogglesTheModelSchema()
    {
        GH_Document doc = new GH_Document();
        GH_GGBakeIFC ifc = new GH_GGBakeIFC();
        doc.AddObject(ifc, false);
        bool before = ModelStore.Model.IsIfc4;
        // After these two menu clicks, IsIfc4 differs from its starting value.
        MenuItem(ifc, "IFC2x3_TC1").PerformClick();
        MenuItem(ifc, "Output Memory").PerformClick();
        Assert.NotEqual(before, ModelStore.Model.IsIfc4);
        // A second click on the schema item, followed by a double-click on the component, returns
        // IsIfc4 to where it started.
        MenuItem(ifc, "IFC2x3_TC1").PerformClick();
        RectangleF box = ifc.Attributes.Bounds;
        ifc.Attributes.RespondToMouseDoubleClick(null, new GH_CanvasMouseEvent(MouseButtons.Left, new PointF(box.X + box.Width / 2, box.Y + box.Height / 2)));
        Assert.Equal(before, ModelStore.Model.IsIfc4);
    }
}
