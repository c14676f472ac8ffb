/*
 * Covers section properties: writing a closed outline to a LIS profile file and reading one back,
 * catalogue and plate property components registering once in the shared model store, and parsing
 * and identifying section definitions. xUnit makes a new instance for each test, so each test gets
 * its own temporary folder named with a new Guid. Dispose deletes that folder with its contents,
 * so files written by one test never reach another.
 */
using System;
using System.IO;
using System.Linq;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Xunit;
using ZenviNia.GH;
using ZenviNia.GH.Structure;
using ZenviNia.Structure.Props;

public class SectionTests : IDisposable
{
    public void Dispose() { if (Directory.Exists(Folder)) Directory.Delete(Folder, true); }

    readonly string Folder = Path.Combine(Path.GetTempPath(), "zenvinia-tests-" + Guid.NewGuid());

    // An L, 100 wide and 150 high with 10 thick legs, drawn in millimetres in the YZ plane.
    static PolylineCurve LShape() => new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(0, 100, 0), new Point3d(0, 100, 10), new Point3d(0, 10, 10), new Point3d(0, 10, 150), new Point3d(0, 0, 150), new Point3d(0, 0, 0) });

    /// <summary>
    /// Pulls each "Y= ... ^ Z= ..." pair from the file text as a "y z" string, keeping the numbers
    /// as written, so comparing against "100 0" also pins their formatting. Text with no such pairs
    /// gives an empty array.
    /// </summary>
    static string[] Corners(string lis) => System.Text.RegularExpressions.Regex.Matches(lis, @"Y=\s*(-?[\d.]+)\^\s*Z=\s*(-?[\d.]+)").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value + " " + m.Groups[2].Value).ToArray();

    [Fact]
    public void SavingAProfileWritesItsCorners()
    {
        RhinoDoc.ActiveDoc = new RhinoDoc();
        Directory.CreateDirectory(Folder);
        ggSaveLISProfile save = Gh.Add(new ggSaveLISProfile());
        Gh.Set(save, 0, Folder);
        Gh.Set(save, 1, "LSHAPE");
        Gh.Set(save, 2, new GH_Curve(LShape()));
        Gh.Solve(save);
        string text = File.ReadAllText(Path.Combine(Folder, "LSHAPE.lis"));
        // The component's output text must equal the file it wrote.
        Assert.Equal(text, Gh.Out(save, 0).Single().ToString());
        // The six corners come back in drawing order, without the closing repeat of (0, 0).
        Assert.Equal(new[] { "0 0", "100 0", "100 10", "10 10", "10 150", "0 150" }, Corners(text));

        // The flipped variant writes the same loop reversed, to a .lis3 file.
        ggSaveLISProfileFlip flip = Gh.Add(new ggSaveLISProfileFlip());
        Gh.Set(flip, 0, Folder);
        Gh.Set(flip, 1, "LSHAPE");
        Gh.Set(flip, 2, new GH_Curve(LShape()));
        Gh.Set(flip, 4, true);
        Gh.Solve(flip);
        string[] flipped = Corners(File.ReadAllText(Path.Combine(Folder, "LSHAPE.lis3")));
        Assert.Equal(6, flipped.Length);
        // In the forward file "100 0" comes before "10 150"; in the flipped file that order is
        // reversed.
        Assert.True(Array.IndexOf(flipped, "10 150") < Array.IndexOf(flipped, "100 0"));
    }

    /// <summary>
    /// Writes a minimal LIS file: a header naming the profile, filler lines, and one POINT block
    /// per tuple with ids counting from 1, carrying U, V and TYPE, then END. It returns the file's
    /// path. Values are strings so that malformed numbers can be written too.
    /// </summary>
    string LisFile(string name, params (string u, string v, int type)[] points)
    {
        string s = "LIS\nTRIBON_PROFILE \"" + name + "\"\na\nb\nc\n<PROFILE_POINT>\n<PROFILE_POINT>\nx\ny\n";
        int id = 1;
        foreach (var p in points)
            s += "<POINT> ID=" + id++ + "^\n-\nU=" + p.u + "^\nV=" + p.v + "^\nTYPE= " + p.type + "^\n-\n-\n-\n";
        Directory.CreateDirectory(Folder);
        string file = Path.Combine(Folder, name + ".lis");
        File.WriteAllText(file, s + "END\n");
        return file;
    }

    [Fact]
    public void LoadingAProfileFileGivesItsOutlineOrTheComponentsError()
    {
        // An L with legs 100 and 150 and thickness 10. Its area is 100·10 + 10·140 = 2400 mm² =
        // 0.0024, and its perimeter is 2·(100 + 150) mm = 0.5.
        string file = LisFile("L100", ("0", "0", 0), ("-100", "0", 0), ("-100", "10", 0), ("-10", "10", 0), ("-10", "150", 0), ("0", "150", 0));
        ggLoadLISProfile load = Gh.Add(new ggLoadLISProfile());
        Gh.Set(load, 0, file);
        Gh.Solve(load);
        StructPropSec section = ((SectionGoo)Gh.Out(load, 0).Single()).Value;
        Assert.Equal("L100", section.Name);
        Assert.Equal(0.0024, section.baseProperties.A, 9);
        Curve outline = section.GetProfileCurves().First();
        Assert.Equal(2 * (0.1 + 0.15), outline.GetLength(), 6);

        // The file's decimal points read the same where the system writes decimal commas.
        System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            Gh.Set(load, 0, LisFile("PL", ("0", "0", 0), ("-100.5", "0", 0), ("-100.5", "10", 0), ("0", "10", 0)));
            Gh.Solve(load);
            // 100.5 must read as one hundred point five under de-DE, giving a perimeter of
            // 2·(0.1005 + 0.01).
            Assert.Equal(2 * (0.1005 + 0.01), ((SectionGoo)Gh.Out(load, 0).Single()).Value.GetProfileCurves().First().GetLength(), 6);
        }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }

        Gh.Set(load, 0, LisFile("BAD", ("0", "0", 0), ("abc", "0", 0)));
        Gh.Solve(load);
        // One unreadable coordinate gives no section at all, only an error.
        Assert.Empty(Gh.Out(load, 0));
        Assert.Contains(Gh.Errors(load), m => m.Contains("Input string was not in a correct format"));
        Gh.Set(load, 0, Path.Combine(Folder, "missing.lis"));
        Gh.Solve(load);
        // A missing file must raise an error; its text is not checked.
        Assert.NotEmpty(Gh.Errors(load));
    }

    [Fact]
    public void ProfileBeamRegistersACatalogueSectionOnce()
    {
        ggCreateProfileBeam beam = Gh.Add(new ggCreateProfileBeam());
        Gh.Set(beam, 0, "HEA200");
        Gh.Set(beam, 1, "S355");
        Gh.Solve(beam);
        StructPropSec section = ((SectionGoo)Gh.Out(beam, 0).Single()).Value;
        section.initSection(false);
        Assert.Same(section, ModelStore.Model.Data.Sections.getByID(section.ID));
        // The area is read after initSection(false) and must fall in the 53.5 to 54.0 cm² band,
        // expressed in m².
        Assert.InRange(section.baseProperties.A, 53.5e-4, 54.0e-4);
        // With no insert point given, the section defaults to MID.
        Assert.Equal(ZenviNia.Ifc.IfcCardinalPointReference.MID, section.insertPoint);
        int count = ModelStore.Model.Data.Sections.Count;
        Gh.Solve(beam);
        Assert.Equal(count, ModelStore.Model.Data.Sections.Count);
    }

    [Fact]
    public void PlatePropertyRegistersItsThicknessOnce()
    {
        ggCreateProp2d prop = Gh.Add(new ggCreateProp2d());
        Gh.Set(prop, 0, 12.5);
        Gh.Set(prop, 1, "PL");
        Gh.Set(prop, 2, "Floor plate");
        Gh.Solve(prop);
        Struct2DProp p = (Struct2DProp)((GH_Struct2dProp)Gh.Out(prop, 0).Single()).Value;
        // The 12.5 mm thickness is stored as 0.0125, and the name joins the "PL" prefix with the
        // thickness as given.
        Assert.Equal(0.0125, p.mThickness, 9);
        Assert.Equal("PL12.5", p.Name);
        Assert.Same(p, ModelStore.Model.Data.Struct2DProps.getByID(p.ID));
        int count = ModelStore.Model.Data.Struct2DProps.Count;
        Gh.Solve(prop);
        Assert.Equal(count, ModelStore.Model.Data.Struct2DProps.Count);
        // Without a name nothing is made.
        Gh.Set(prop, 1);
        Gh.Solve(prop);
        Assert.Empty(Gh.Out(prop, 0));
    }

    [Fact]
    public void ObsoletePropertyComponentsStillRegisterTheirProperties()
    {
        ggCreateProp2dSS_OBSOLETE plate = Gh.Add(new ggCreateProp2dSS_OBSOLETE());
        Gh.Set(plate, 0, 10);
        Gh.Set(plate, 1, "PL");
        Gh.Solve(plate);
        // The integer 10 arrives as a thickness of 0.01.
        Assert.Equal(0.01, ((Struct2DProp)((GH_Struct2dProp)Gh.Out(plate, 0).Single()).Value).mThickness, 9);

        ggCreatePropertyBeamSS_OBSOLETE ss = Gh.Add(new ggCreatePropertyBeamSS_OBSOLETE());
        Gh.Set(ss, 0, "HEB300");
        Gh.Set(ss, 4, (int)InsertPoint.TOPMID);
        Gh.Solve(ss);
        StructPropSec s1 = ((SectionGoo)Gh.Out(ss, 0).Single()).Value;
        Assert.Equal(ZenviNia.Ifc.IfcCardinalPointReference.TOPMID, s1.insertPoint);

        ggCreatePropertyBeamSS2_OBSOLETE ss2 = Gh.Add(new ggCreatePropertyBeamSS2_OBSOLETE());
        Gh.Set(ss2, 0, "HEB300");
        Gh.Solve(ss2);
        StructPropSec s2 = ((SectionGoo)Gh.Out(ss2, 0).Single()).Value;
        s2.initSection(false);
        Assert.Equal(149e-4, s2.baseProperties.A, 4);
        // Two components given the same HEB300 name still produce separate section objects.
        Assert.NotSame(s1, s2);
        Assert.Same(s2, ModelStore.Model.Data.Sections.getByID(s2.ID));
    }

    [Fact]
    public void SectionDefinitionsParseAndIdentifyCutProfiles()
    {
        StructBaseProperties rhs = StructBaseProperties.Parse("RHS200*100*6");
        Assert.NotNull(rhs);
        // Parsing the printed form gives the same printed form again.
        Assert.Equal(rhs.ToString(), StructBaseProperties.Parse(rhs.ToString()).ToString());
        Assert.InRange(rhs.A, 0.0033, 0.0035);
        // Unknown text gives null, not an exception.
        Assert.Null(StructBaseProperties.Parse("NOT A SECTION"));

        // The outline of a catalogue section, cut from a member, is found in the catalogue again.
        StructBaseProperties hea = StructBaseProperties.Parse("HEA200");
        Curve outline = hea.getOuterProfileCurveSI(ZenviNia.Ifc.IfcCardinalPointReference.MID, true);
        // The MID outer outline of HEA200 is matched back against every catalogue region, with
        // tolerances of 0.0001 and 0.01. The call returns the title, and hands the matched
        // properties out through found.
        string title = StructBaseProperties.IdentifySection(outline, 0.0001, 0.01, ZenviNia.SectionCatalogue.StructCatalogueCollection.Region.All, out StructBaseProperties found);
        Assert.Equal(hea.Title, title);
        Assert.Equal(hea.A, found.A, 9);
    }
}
