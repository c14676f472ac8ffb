/*
 * Groups the typed structure arrays of one model and finds or creates section, profile and 2D
 * property records in them by case-insensitive matching. The constructor replaces the Beams,
 * GridLines, Struct2DProps, Sections and Stories arrays with model-bound ones and lists them in
 * Arrays, so ResetAll reaches only those five; the other arrays keep their field initialisers.
 * GetOrAddSection normalises a property string, resolves a material, scans Sections for a match
 * and otherwise adds a new section. FindOrAddProfile returns a new profile without adding it,
 * while FindOrAddProp2D adds its new record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenviNia.Structure;
using Props = ZenviNia.Structure.Props;
using TEKLA = ZenviNia.Structure.TEKLA;
using Ifc = ZenviNia.Ifc;

class StructureCollections {
    internal StructureArrayAdvanced<Props.Struct2DProp> Struct2DProps;
    internal StructureModel Model;
    internal StructureArray<Props.StructPropSec> Sections = new StructureArray<Props.StructPropSec>(0);
    internal String SourceName = "";
    internal String SourceFolder = "";
    internal double Tolerance = 0.001;
    internal StructureArray<TEKLA.TEKLABeam> Beams;
    internal StructureArray<StructGridLine> GridLines;
    internal StructureArray<BuildingStory> Stories;
    /// <summary>
    /// Only arrays listed here are reset by ResetAll, so an array built in the constructor without
    /// being added here keeps its contents.
    /// </summary>
    internal List<IStructureArray> Arrays = new List<IStructureArray>();
    internal StructureArray<ContourPlatePart> Nodes = new StructureArray<ContourPlatePart>(0);
    internal StructureArray<PartAssembly> Items = new StructureArray<PartAssembly>(0);
    internal StructureArray<StructMaterial> Materials = new StructureArray<StructMaterial>(0);
    internal StructureArray<TEKLA.TEKLASingleBar> SingleBars = new StructureArray<TEKLA.TEKLASingleBar>(0);
    internal StructureArray<TEKLA.TEKLAConnection> Connections = new StructureArray<TEKLA.TEKLAConnection>(0);
    internal StructureArray<TEKLA.TEKLAPhase> Phases = new StructureArray<TEKLA.TEKLAPhase>(0);
    internal StructureArray<TEKLA.TEKLAControlGeometry> ControlGeometries = new StructureArray<TEKLA.TEKLAControlGeometry>(0);
    internal StructureArray<TEKLA.TEKLAItem> TeklaItems = new StructureArray<TEKLA.TEKLAItem>(0);
    internal StructureArray<TEKLA.TEKLAShape> Shapes = new StructureArray<TEKLA.TEKLAShape>(0);
    internal StructureCollections(StructureModel model) {
        Model = model;
        Arrays.Add(Beams = new StructureArray<TEKLA.TEKLABeam>(model, 0));
        Arrays.Add(GridLines = new StructureArray<StructGridLine>(model, 0));
        Arrays.Add(Struct2DProps = new StructureArrayAdvanced<Props.Struct2DProp>(model, 0));
        Arrays.Add(Sections = new StructureArray<Props.StructPropSec>(model, 0));
        Arrays.Add(Stories = new StructureArray<BuildingStory>(model, 0));
    }
    /// <summary>
    /// Calls Reset with the model and the flag on each listed array, in the order the constructor
    /// added them.
    /// </summary>
    internal void ResetAll(bool all) {
        foreach (IStructureArray sa in Arrays)
            sa.Reset(Model, all);
    }
    internal Props.StructPropSec GetOrAddSection(string prop, Ifc.IfcProfileDef profile, Ifc.IfcMaterial material, Guid guid) {
        // sbp comes from the IFC profile when one is given, otherwise from parsing prop; it can be
        // null, which later leaves the new section's Def null.
        Props.StructBaseProperties sbp = profile != null ? Props.StructBaseProperties.createFromIfcProfileDef(profile) : Props.StructBaseProperties.Parse(prop);
        if (string.IsNullOrEmpty(prop) && profile != null)
            prop = profile.Name;
        // Without name or profile the name is "UNIVERSAL_BEAM" plus Sections.NextFreeId(1), e.g. 3
        // gives "UNIVERSAL_BEAM3"; with a profile it is "2 " plus its StepId, e.g. 57 gives "2
        // 57".
        if (string.IsNullOrEmpty(prop))
            prop = (profile == null) ? "UNIVERSAL_BEAM" + Sections.NextFreeId(1).ToString() : "2 " + profile.StepId.ToString();
        // A name starting with "1 ", or one that does not parse while sbp exists, is replaced by
        // sbp's string form.
        if (prop.StartsWith("1 ") || (Props.StructBaseProperties.Parse(prop) == null && sbp != null))
            prop = sbp.ToString();
        prop = prop.Replace(StringResources.LookupString(19652), StringResources.LookupString(19694));
        // A "0 " name ending in "$$" or "$-$" loses the prefix and suffix: "0 ABC$$" becomes "2
        // ABC" and "0 ABC$-$" becomes "1 ABC".
        if (prop.StartsWith("0 ")) {
            if (prop.EndsWith("$$")) {
                prop = "2 " + prop.Substring(2, prop.Length - 4);
            }
            else if (prop.EndsWith("$-$")) {
                prop = "1 " + prop.Substring(2, prop.Length - 5);
            }
        }
        StructMaterial mat = null;
        // Without an IFC material, one shared "UNDEFINED" material with zero constants is created
        // on first need and reused afterwards, since it is found by name.
        if (material == null) {
            string s = "UNDEFINED";
            mat = Materials.getByName(s);
            if (mat == null) {
                mat = new StructMaterialElasticIso(Materials.NextFreeId(1), "UNDEFINED", 0, 0, 0, 0, 0, 0);
                Materials.Add(mat);
            }
        }
        else
            mat = material.mStructMaterial;

        // Scans slots 1 to Last inclusive; a match needs the same name ignoring case and the same
        // material ID, so one name used with two materials yields two sections.
        int iMax = Sections.Last + 1;
        for (int i = 1; i < iMax; i++) {
            Props.StructPropSec cs = Sections[i];
            if (cs != null && string.Compare(cs.Name, prop, true) == 0 && (cs.mMatIndex == mat.ID))
                return cs;
        }
        // A new section takes the next free id and starts with definitionValid false.
        Props.StructPropSec sps = new Props.StructPropSec(Sections.NextFreeId(1), prop, mat.Name) { Def = sbp?.ToString() };
        sps.mMatIndex = mat.ID;
        sps.baseProperties = sbp;
        sps.definitionValid = false;
        if (profile != null) {
            Ifc.IfcProfileProperties p = profile.HasProperties.Where(x => string.Compare(x.Name, "UGTBarefoot Section Properties", true) == 0).FirstOrDefault();
            if (p != null) {
                Ifc.IfcPropertySingleValue isv = p["Area"] as Ifc.IfcPropertySingleValue;
                if (isv != null)
                    sps.baseProperties.A = Convert.ToDouble(isv.NominalValue.ValueString);
                isv = p["ShearAreaY"] as Ifc.IfcPropertySingleValue;
                if (isv != null)
                    sps.baseProperties.Asy = Convert.ToDouble(isv.NominalValue.ValueString);
                isv = p["ShearAreaZ"] as Ifc.IfcPropertySingleValue;
                if (isv != null)
                    sps.baseProperties.Asz = Convert.ToDouble(isv.NominalValue.ValueString);
                isv = p["MomentOfInertiaY"] as Ifc.IfcPropertySingleValue;
                if (isv != null)
                    sps.baseProperties.Iyy = Convert.ToDouble(isv.NominalValue.ValueString);
                isv = p["MomentOfInertiaZ"] as Ifc.IfcPropertySingleValue;
                if (isv != null)
                    sps.baseProperties.Izz = Convert.ToDouble(isv.NominalValue.ValueString);
                isv = p["TorsionalConstantX"] as Ifc.IfcPropertySingleValue;
                if (isv != null)
                    sps.baseProperties.It = Convert.ToDouble(isv.NominalValue.ValueString);
            }
        }

        // Guid.Empty leaves the section's own Guid unchanged.
        if (guid != Guid.Empty)
            sps.Guid = guid;
        Sections.Add(sps);
        return sps;
    }
    /// <summary>
    /// A match needs all six values equal, strings ignoring case. The new profile is not added to
    /// Sections, so a repeat call finds no match and builds another profile unless it has been
    /// added.
    /// </summary>
    internal Props.StructPropSec FindOrAddProfile(string p1, string p2, string p3, string p4, TEKLA.TEKLABeam.TeklaType p5, TEKLA.TEKLAPart.CastUnitTypeEnum p6) {
        int iMax = Sections.Last;
        for (int i = 1; i <= iMax; i++) {
            Props.StructPropSec cs = Sections[i];
            if (cs != null && string.Compare(p1, cs.Name, true) == 0 && string.Compare(cs.mMaterialPrefix, p2, true) == 0 && string.Compare(cs.mFinish, p3, true) == 0 && string.Compare(p4, cs.mClass, true) == 0 && p5 == cs.teklaType  && p6 == cs.castUnitType)
                return cs;
        }
        return new TEKLA.TeklaProfile(p1, p2, p3, p4, p5, p6, Ifc.IfcCardinalPointReference.DEFAULT) { ID = Sections.NextFreeId(1) };
    }
    /// <summary>
    /// The candidate is built first so the search compares its constructed Name; n is compared with
    /// mMaterialPrefix and desc with mFinish, while m, p and layer are not compared.
    /// </summary>
    internal Props.Struct2DProp FindOrAddProp2D(int m, string n, string desc, string p, bool layer) {
        int iMax = Struct2DProps.Last;
        Props.Struct2DProp s2DP = new Props.Struct2DProp(m, n, desc, p, layer);
        string name = s2DP.Name;
        for (int i = 1; i <= iMax; i++) {
            Props.Struct2DProp cs = Struct2DProps[i];
            if (cs != null && string.Compare(name, cs.Name, true) == 0 && string.Compare(cs.mMaterialPrefix, n, true) == 0 && string.Compare(desc, cs.mFinish, true) == 0)
                return cs;
        }
        // Only a record with no match gets an id and is added to Struct2DProps.
        s2DP.ID = Struct2DProps.NextFreeId(1);
        Struct2DProps.Add(s2DP);
        return s2DP;
    }
}
