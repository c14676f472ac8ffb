/*
 * Writes structure models to IFC through ExportToIfc, whose save dialog FileDialogs answers, and
 * checks the STEP text record by record. Model reads, through TeklaRead, the objects that
 * TeklaStandIn.Insert puts in place. Records indexes the DATA lines by id, and Link turns a '#n'
 * reference into the id of the record it points to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino;
using Xunit;
using ZenviNia.Structure;
using TM = Tekla.Structures.Model;

public class IfcExportTests
{
    /// <summary>Two beams, a poly-beam and a plate in the Tekla stand-in, read as the export command reads them.</summary>
    internal static StructureModel Model()
    {
        TeklaStandIn.Insert();
        StructureModel model = new StructureModel(0.0001);
        TeklaRead.Read(model, false);
        return model;
    }

    /// <summary>The DATA records of a STEP file: id → (entity name, attribute text).</summary>
    static Dictionary<int, Tuple<string, string>> Records(string file)
    {
        Dictionary<int, Tuple<string, string>> records = new Dictionary<int, Tuple<string, string>>();
        foreach (string line in File.ReadAllLines(file).Where(l => l.StartsWith("#")))
        {
            // For '#7=IFCAXIS2PLACEMENT3D(#4,#5,#6);' the id is 7, the name runs from after '=' to
            // '(', and the attributes are '#4,#5,#6' with the trailing ');' cut off. Each record
            // must sit on one line.
            int eq = line.IndexOf('='), open = line.IndexOf('(');
            records[int.Parse(line.Substring(1, eq - 1))] = Tuple.Create(line.Substring(eq + 1, open - eq - 1), line.Substring(open + 1, line.Length - open - 3));
        }
        return records;
    }

    static string Export(StructureModel model)
    {
        string file = Path.Combine(Path.GetTempPath(), "zenvinia-export-" + Guid.NewGuid().ToString("N") + ".ifc");
        // True means the file was written to the path typed into the dialog.
        Assert.True(FileDialogs.Answer(file, model.ExportToIfc));
        return file;
    }

    static int Link(string text) => int.Parse(text.TrimStart('#'));

    [Fact]
    public void TeklaModelExportsItsFourElementsWithProfilesMaterialsAndPlacements()
    {
        string file = Export(Model());
        Assert.Contains("FILE_SCHEMA(('IFC4'));", File.ReadAllText(file));
        Dictionary<int, Tuple<string, string>> records = Records(file);
        List<int> beams = records.Where(r => r.Value.Item1 == "IFCBEAMSTANDARDCASE").Select(r => r.Key).ToList();
        // The straight members come out as standard-case beams and the curved one as a plain
        // IFCBEAM.
        int curved = records.Single(r => r.Value.Item1 == "IFCBEAM").Key, plate = records.Single(r => r.Value.Item1 == "IFCPLATE").Key;
        Assert.Equal(2, beams.Count);
        string contained = records.Single(r => r.Value.Item1 == "IFCRELCONTAINEDINSPATIALSTRUCTURE").Value.Item2;
        foreach (int element in beams.Concat(new[] { curved, plate }))
            Assert.Contains("#" + element, contained);
        // The last attribute of the containment is the structure holding the elements, which must
        // be the building.
        Assert.EndsWith("#" + records.Single(r => r.Value.Item1 == "IFCBUILDING").Key, contained);
        // Profiles by name, lengths in metres, the plate as a 1 x 0.6 rectangle 12 mm thick of S355.
        Assert.Equal(new[] { "'HEA200'", "'IPE300'" }, records.Values.Where(r => r.Item1 == "IFCARBITRARYCLOSEDPROFILEDEF").Select(r => r.Item2.Split(',')[1]).OrderBy(x => x));
        Assert.Contains(records.Values, r => r.Item1 == "IFCRECTANGLEPROFILEDEF" && r.Item2.EndsWith(",1.,0.6"));
        Assert.Contains(records.Values, r => r.Item1 == "IFCMATERIALLAYER" && r.Item2.Contains(",0.012,"));
        Assert.Single(records.Values, r => r.Item1 == "IFCMATERIAL" && r.Item2.StartsWith("'S355'"));
        // Each beam's placement: the IPE300 starts 2 m along Y; the section's middle is the cardinal point.
        List<string> origins = beams.Select(b => records[Link(records[Link(records[b].Item2.Split(',')[5])].Item2.Split(',')[1])].Item2).Select(a => records[Link(a.Split(',')[0])].Item2).ToList();
        Assert.Equal(new[] { "(0.,0.,0.)", "(0.,2.,0.)" }, origins.OrderBy(o => o));
        // The second attribute of each usage is the cardinal point.
        Assert.All(records.Values.Where(r => r.Item1 == "IFCMATERIALPROFILESETUSAGE"), r => Assert.Equal("5", r.Item2.Split(',')[1]));
    }

    [Fact]
    public void EmptyModelExportsProjectBuildingAndUnitsAndACancelledDialogWritesNothing()
    {
        RhinoDoc.ActiveDoc = new RhinoDoc();
        string file = Export(new StructureModel(0.0001));
        Dictionary<int, Tuple<string, string>> records = Records(file);
        Assert.Contains(records.Values, r => r.Item1 == "IFCPROJECT");
        Assert.Contains(records.Values, r => r.Item1 == "IFCBUILDING");
        // '*' dimensions and a '$' prefix give plain metres.
        Assert.Contains(records.Values, r => r.Item1 == "IFCSIUNIT" && r.Item2 == "*,.LENGTHUNIT.,$,.METRE.");
        Assert.DoesNotContain(records.Values, r => r.Item1.StartsWith("IFCBEAM") || r.Item1 == "IFCPLATE");

        // Answering with no name presses Cancel. ExportToIfc then returns false, and the number of
        // .ifc files in the temp folder is unchanged.
        int files = Directory.GetFiles(Path.GetTempPath(), "*.ifc").Length;
        Assert.False(FileDialogs.Answer(null, new StructureModel(0.0001).ExportToIfc));
        Assert.Equal(files, Directory.GetFiles(Path.GetTempPath(), "*.ifc").Length);
    }
}
