/*
 * Reads IFC files with DatabaseIfc, builds Tekla objects from them through
 * IfcProject.generateModel, and then lists the beams and contour plates that appeared in the Tekla
 * model. Generate repeats the import path after the file is chosen and returns false when the file
 * has no project. Tests reset ModelStore.Model and TM.InMemoryModel before generating, so only
 * that import's objects are counted. The hand-written file is in millimetres and the program's own
 * export is in metres.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino;
using Xunit;
using ZenviNia.Ifc;
using ZenviNia.Structure;
using ZenviNia.Structure.TEKLA;
using TM = Tekla.Structures.Model;

public class IfcImportTests
{
    /// <summary>Two HEA200 beams and a 10 mm plate, in millimetres, as another program writes them (with a site and storey this program doesn't read).</summary>
    const string HandWritten = @"ISO-10303-21;
HEADER;
FILE_DESCRIPTION(('ViewDefinition [ReferenceView_V1.2]'),'2;1');
FILE_NAME('frame.ifc','2026-12-01T10:00:00',('An engineer'),('An office'),'Other Modeller 9','Other Modeller 9','');
FILE_SCHEMA(('IFC4'));
ENDSEC;
DATA;
#1=IFCPERSON($,'Engineer',$,$,$,$,$,$);
#2=IFCSIUNIT(*,.LENGTHUNIT.,.MILLI.,.METRE.);
#3=IFCUNITASSIGNMENT((#2));
#4=IFCCARTESIANPOINT((0.,0.,0.));
#5=IFCDIRECTION((0.,0.,1.));
#6=IFCDIRECTION((1.,0.,0.));
#7=IFCAXIS2PLACEMENT3D(#4,#5,#6);
#8=IFCGEOMETRICREPRESENTATIONCONTEXT($,'Model',3,1.E-05,#7,$);
#9=IFCGEOMETRICREPRESENTATIONSUBCONTEXT('Body','Model',*,*,*,*,#8,$,.MODEL_VIEW.,$);
#10=IFCPROJECT('2O2Fr$t4X7Zf8NOew3FLOH',$,'Frame',$,$,$,$,(#8),#3);
#11=IFCSITE('2O2Fr$t4X7Zf8NOew3FLO1',$,'Site',$,$,$,$,$,$,$,$,$,$,$);
#12=IFCBUILDING('2O2Fr$t4X7Zf8NOew3FLO2',$,'Hall',$,$,$,$,$,$,$,$,$);
#13=IFCBUILDINGSTOREY('2O2Fr$t4X7Zf8NOew3FLO3',$,'Level 1',$,$,$,$,$,$,0.);
#14=IFCRELAGGREGATES('2O2Fr$t4X7Zf8NOew3FLO4',$,$,$,#10,(#11));
#15=IFCRELAGGREGATES('2O2Fr$t4X7Zf8NOew3FLO5',$,$,$,#11,(#12));
#16=IFCMATERIAL('S355',$,'Steel');
#20=IFCCARTESIANPOINT((-100.,-95.));
#21=IFCCARTESIANPOINT((100.,-95.));
#22=IFCCARTESIANPOINT((100.,-85.));
#23=IFCCARTESIANPOINT((3.25,-85.));
#24=IFCCARTESIANPOINT((3.25,85.));
#25=IFCCARTESIANPOINT((100.,85.));
#26=IFCCARTESIANPOINT((100.,95.));
#27=IFCCARTESIANPOINT((-100.,95.));
#28=IFCCARTESIANPOINT((-100.,85.));
#29=IFCCARTESIANPOINT((-3.25,85.));
#30=IFCCARTESIANPOINT((-3.25,-85.));
#31=IFCCARTESIANPOINT((-100.,-85.));
#32=IFCPOLYLINE((#20,#21,#22,#23,#24,#25,#26,#27,#28,#29,#30,#31,#20));
#33=IFCARBITRARYCLOSEDPROFILEDEF(.AREA.,'HEA200',#32);
#40=IFCCARTESIANPOINT((0.,0.,0.));
#41=IFCAXIS2PLACEMENT3D(#40,#6,$);
#42=IFCLOCALPLACEMENT($,#41);
#43=IFCAXIS2PLACEMENT3D(#4,$,$);
#44=IFCEXTRUDEDAREASOLID(#33,#43,#5,6000.);
#45=IFCSHAPEREPRESENTATION(#9,'Body','SweptSolid',(#44));
#46=IFCPRODUCTDEFINITIONSHAPE($,$,(#45));
#47=IFCBEAM('0xjkRtRf19Hh3f5n5xXcQU',$,'B1',$,$,#42,#46,$,.BEAM.);
#50=IFCCARTESIANPOINT((0.,3000.,0.));
#51=IFCAXIS2PLACEMENT3D(#50,#6,$);
#52=IFCLOCALPLACEMENT($,#51);
#53=IFCEXTRUDEDAREASOLID(#33,#43,#5,4000.);
#54=IFCSHAPEREPRESENTATION(#9,'Body','SweptSolid',(#53));
#55=IFCPRODUCTDEFINITIONSHAPE($,$,(#54));
#56=IFCBEAM('1xjkRtRf19Hh3f5n5xXcQU',$,'B2',$,$,#52,#55,$,.BEAM.);
#60=IFCRECTANGLEPROFILEDEF(.AREA.,'PL10',$,800.,500.);
#61=IFCCARTESIANPOINT((400.,250.,1000.));
#62=IFCAXIS2PLACEMENT3D(#61,$,$);
#63=IFCLOCALPLACEMENT($,#62);
#64=IFCEXTRUDEDAREASOLID(#60,#43,#5,10.);
#65=IFCSHAPEREPRESENTATION(#9,'Body','SweptSolid',(#64));
#66=IFCPRODUCTDEFINITIONSHAPE($,$,(#65));
#67=IFCPLATE('2xjkRtRf19Hh3f5n5xXcQU',$,'P1',$,$,#63,#66,$,.SHEET.);
#70=IFCRELCONTAINEDINSPATIALSTRUCTURE('2O2Fr$t4X7Zf8NOew3FLO6',$,$,$,(#47,#56,#67),#13);
#71=IFCRELASSOCIATESMATERIAL('2O2Fr$t4X7Zf8NOew3FLO7',$,$,$,(#47,#56,#67),#16);
ENDSEC;
END-ISO-10303-21;
";

    /// <summary>
    /// Collects every model object of one kind through the selector and casts each to T. A cast
    /// fails if the kind and T don't match.
    /// </summary>
    static List<T> All<T>(TM.ModelObject.ModelObjectEnum kind) where T : TM.ModelObject
    {
        List<T> list = new List<T>();
        TM.ModelObjectEnumerator e = new TM.Model().GetModelObjectSelector().GetAllObjectsWithType(kind);
        while (e.MoveNext()) list.Add((T)e.Current);
        return list;
    }

    /// <summary>What convertFromIFC does behind its licence check, once the file is chosen.</summary>
    static bool Generate(string file)
    {
        DatabaseIfc db = new DatabaseIfc(file);
        // Context is null when the file holds no IfcProject, and the method returns before
        // touching any model.
        if (db.Context == null)
            return false;
        TEKLAPart.GenerateOptions go = new TEKLAPart.GenerateOptions(new TM.Model(), true, 0.0001);
        IfcProject project = db.Context as IfcProject;
        project.Database.mGenericProfiles = true;
        // Objects are generated into ModelStore.Model and into the Tekla model held by the
        // options. The result is generateModel's own.
        return project.generateModel(ModelStore.Model, go);
    }

    [Fact]
    public void HandWrittenFileGeneratesTwoBeamsAndAPlate()
    {
        RhinoDoc.ActiveDoc = new RhinoDoc();
        // Fresh models, so only the objects from this file are counted.
        ModelStore.Model = new StructureModel(0.0001);
        TM.InMemoryModel.Reset();
        string file = Path.Combine(Path.GetTempPath(), "zenvinia-hand-" + Guid.NewGuid().ToString("N") + ".ifc");
        File.WriteAllText(file, HandWritten);
        // The file's length unit is the millimetre.
        Assert.Equal(0.001, new DatabaseIfc(file).ScaleSI, 9);
        Assert.True(Generate(file));
        // Ordering by start Y puts B1, placed at the origin, before B2, placed at y 3000.
        List<TM.Beam> beams = All<TM.Beam>(TM.ModelObject.ModelObjectEnum.BEAM).OrderBy(b => b.StartPoint.Y).ToList();
        Assert.Equal(new[] { "HEA200", "HEA200" }, beams.Select(b => b.Profile.ProfileString));
        // Each placement turns the extrusion direction to world X, so the depths 6000 and 4000
        // become X spans. The Tekla model keeps the file's millimetres.
        Assert.Equal(new[] { 6000.0, 4000.0 }, beams.Select(b => Math.Round(b.EndPoint.X - b.StartPoint.X, 6)));
        Assert.Equal(new[] { 0.0, 3000.0 }, beams.Select(b => Math.Round(b.StartPoint.Y, 6)));
        TM.ContourPlate plate = All<TM.ContourPlate>(TM.ModelObject.ModelObjectEnum.CONTOURPLATE).Single();
        List<TM.ContourPoint> corners = plate.Contour.ContourPoints.Cast<TM.ContourPoint>().ToList();
        // The 800 x 500 rectangle is centred on (400, 250) at height 1000.
        Assert.Equal(800, corners.Max(c => c.X) - corners.Min(c => c.X), 6);
        Assert.Equal(500, corners.Max(c => c.Y) - corners.Min(c => c.Y), 6);
        // The contour points sit at 1005: the placement height plus half the 10 mm thickness.
        Assert.All(corners, c => Assert.Equal(1005, c.Z, 6));
    }

    [Fact]
    public void OwnExportReadsBackItsElementsAndAFileWithoutProjectFails()
    {
        StructureModel model = IfcExportTests.Model();
        string file = Path.Combine(Path.GetTempPath(), "zenvinia-own-" + Guid.NewGuid().ToString("N") + ".ifc");
        Assert.True(FileDialogs.Answer(file, model.ExportToIfc));
        DatabaseIfc db = new DatabaseIfc(file);
        Assert.IsType<IfcProject>(db.Context);
        // The program's own export is in metres, so ScaleSI is 1.
        Assert.Equal(1, db.ScaleSI);
        Assert.Equal(2, db.Entities.OfType<IfcBeamStandardCase>().Count());
        // The plain IFCBEAM is the one that isn't a standard case.
        Assert.Single(db.Entities.OfType<IfcBeam>().Where(b => !(b is IfcBeamStandardCase)));
        Assert.Single(db.Entities.OfType<IfcPlate>());
        Assert.Equal(new[] { "HEA200", "IPE300" }, db.Entities.OfType<IfcMaterialProfile>().Select(p => p.Name).OrderBy(n => n));
        Assert.Equal(4, db.Entities.OfType<IfcRelContainedInSpatialStructure>().Single().RelatedElements.Count);
        // The extruded solids' own attributes are written with hidden strings, so their direction and
        // depth don't read back and no element can be generated from them.
        Assert.All(db.Entities.OfType<IfcExtrudedAreaSolid>(), s => Assert.Null(s.ExtrudedDirection));
        // Fresh models, as in the hand-written case, before generating from the exported file.
        ModelStore.Model = new StructureModel(0.0001);
        TM.InMemoryModel.Reset();
        Assert.False(Generate(file));

        string empty = Path.Combine(Path.GetTempPath(), "zenvinia-none-" + Guid.NewGuid().ToString("N") + ".ifc");
        // A file whose only record is a point has no project.
        File.WriteAllText(empty, "ISO-10303-21;\nHEADER;\nFILE_SCHEMA(('IFC4'));\nENDSEC;\nDATA;\n#1=IFCCARTESIANPOINT((0.,0.,0.));\nENDSEC;\nEND-ISO-10303-21;\n");
        Assert.Null(new DatabaseIfc(empty).Context);
        // Generate returns false on a null Context.
        Assert.False(Generate(empty));
    }
}
