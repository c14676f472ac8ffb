/*
 * Holds one structural cross-section and turns it into Rhino geometry, IFC profiles and
 * profile-point text. The shape lives in baseProperties, which initSection parses lazily from the
 * definition text or, failing that, from Name. Most accessors call initSection first whenever
 * sectionInitialized is false. Geometry methods ask baseProperties for curves, meshes or breps at
 * an insertion point, then return them, sweep or extrude them along a path, or register them as a
 * block definition. Other methods set baseProperties directly, from scaled copies, drawn geometry
 * or a profile text file, and BuildDescription writes the shape back out as text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ZenviNia.Ifc;
using ZenviNia.Structure;
using ZenviNia.Structure.Elements;
using ZenviNia.Structure.TEKLA;
using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using Rhino.Render;

namespace ZenviNia.Structure.Props
{
    /// <summary>
    /// State shared by every member: baseProperties is the parsed shape, definition its caption
    /// text, and sectionInitialized is true only after initSection(true) has run since the last
    /// reset.
    /// </summary>
    [Serializable]
    public class StructPropSec : StructProp
    {
        /// <summary>
        /// When true, initSection returns before parsing, so baseProperties stays exactly as
        /// assigned, as in the analysis-values constructor. Assigning Def clears it.
        /// </summary>
        public bool mIsExplicit
        {
            get
            {
                return mSectIsExplicit;
            }
            set
            {
                mSectIsExplicit = value;
            }
        }

        /// <summary>
        /// Passed to the mesh, brep, extrusion and sweep builders. Defaults to true through
        /// capEnabled. When false, BuildInstanceName appends an extra tag so capped and uncapped
        /// blocks get different names.
        /// </summary>
        public bool Cap
        {
            get
            {
                return capEnabled;
            }
            set
            {
                capEnabled = value;
            }
        }

        /// <summary>
        /// When true, GetInstanceDefinition builds a mesh instead of a brep, GetGeometryForCurve
        /// tries a mesh for straight paths, and BuildInstanceName adds MESH to the block name. The
        /// backing field has no initializer, so it starts false.
        /// </summary>
        public bool Mesh
        {
            get
            {
                return bTryMesh;
            }
            set
            {
                bTryMesh = value;
            }
        }

        /// <summary>
        /// Passed to every profile builder. initFactored sets it to true, and every constructor
        /// except the protected seven-argument one calls initFactored.
        /// </summary>
        public bool Fillets
        {
            get
            {
                return mbIncFillets;
            }
            set
            {
                mbIncFillets = value;
            }
        }

        public Brep Face
        {
            get
            {
                Brep brep = GetFace();
                if (brep != null)
                {
                    brep.Transform(SolviFen.SolviFen.mXformToCAD);
                }
                return brep;
            }
        }

        /// <summary>
        /// Catalogue sections, explicit sections and StructGeomProperties shapes return the stored
        /// definition text. Any other shape returns the text made by baseProperties.ToString() when
        /// that text is non-empty. Any exception, including a null baseProperties reaching
        /// ToString, falls through to the stored definition.
        /// </summary>
        public string Def
        {
            get
            {
                try
                {
                    if (this.baseProperties != null && this.baseProperties.mIsCatalogue)
                    {
                        return definition;
                    }
                    if (this.baseProperties != null && this.baseProperties.mIsExplicit)
                    {
                        return definition;
                    }
                    StructBaseProperties structBaseProperties = this.baseProperties as StructGeomProperties;
                    if (structBaseProperties != null)
                    {
                        return definition;
                    }
                    string text = this.baseProperties.ToString();
                    if (text != "")
                    {
                        return text;
                    }
                }
                catch (Exception)
                {
                }
                return definition;
            }
            // Clears the explicit flag and sectionInitialized so the next geometry request runs
            // initSection again. baseProperties is left as it is, and initSection only parses when
            // it is null, so ClearSection is needed before a new definition takes effect.
            set
            {
                this.mIsExplicit = false;
                this.sectionInitialized = false;
                this.definition = value;
            }
        }

        /// <summary>
        /// The cardinal point that geometry methods use whenever a caller passes DEFAULT. The field
        /// starts at MID.
        /// </summary>
        public IfcCardinalPointReference IP
        {
            get
            {
                return this.insertPoint;
            }
            set
            {
                this.insertPoint = value;
            }
        }

        /// <summary>
        /// Reading this may run initSection(false), which parses the definition but leaves
        /// sectionInitialized false.
        /// </summary>
        public bool IsCatalogue
        {
            get
            {
                return this.IsCatalogueSection();
            }
        }

        public IfcProfileDef Profile
        {
            get
            {
                // initSection(true) also runs when the section is marked initialized but
                // baseProperties is still null, giving a parse a second chance.
                if (!this.sectionInitialized || this.baseProperties == null)
                {
                    this.initSection(true);
                }
                if (this.baseProperties == null)
                {
                    return null;
                }
                // Each read builds a new, separate IFC database, uses a scale of 1.0 and passes an
                // empty list, so the result is never tied to a model database.
                return this.baseProperties.CreateProfileDef(new DatabaseIfc(false, ModelView.Ifc4NotAssigned), this.Name, 1.0, new List<int>());
            }
        }

        internal void SetDatabase(DatabaseIfc db, FactoryIfc context)
        {
        }

        /// <summary>
        /// Copies settings and analysis values. sectionAnalysis is duplicated, but baseProperties
        /// is assigned by reference, so both sections share one shape object. sectionInitialized,
        /// bTryMesh and the cached sizes and block are not copied, so the copy re-initializes on
        /// first use.
        /// </summary>
        public StructPropSec(StructPropSec sps)
            : base(sps)
        {
            this.mPrincipal = sps.mPrincipal;
            this.teklaType = sps.teklaType;
            this.cost = sps.cost;
            if (sps.sectionAnalysis != null)
            {
                this.sectionAnalysis = new Section_Analysis(sps.sectionAnalysis);
            }
            this.principal = sps.principal;
            this.capEnabled = sps.capEnabled;
            this.mIsExplicit = sps.mIsExplicit;
            this.insertPoint = sps.insertPoint;
            this.definitionValid = sps.definitionValid;
            this.definition = sps.definition;
            this.baseProperties = sps.baseProperties;
            this.initFactored();
        }

        /// <summary>
        /// Builds a list of every IfcCardinalPointReference value, in the order Enum.GetValues
        /// returns them, for use as a bindable choice list.
        /// </summary>
        public static BindingList<IfcCardinalPointReference> findBindingList()
        {
            BindingList<IfcCardinalPointReference> bindingList = new BindingList<IfcCardinalPointReference>();
            using (IEnumerator<Enum> enumerator = Enum.GetValues(typeof(IfcCardinalPointReference)).Cast<Enum>().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var enum3 = (IfcCardinalPointReference)enumerator.Current;
                    bindingList.Add(enum3);
                }
            }
            return bindingList;
        }

        /// <summary>
        /// Sets Fillets to true. The fillet flag is the only state it touches.
        /// </summary>
        private void initFactored()
        {
            this.Fillets = true;
        }

        public StructPropSec()
        {
            this.initFactored();
        }

        internal StructPropSec(int loid)
            : base(loid)
        {
            this.initFactored();
        }

        internal StructPropSec(int loid, string strName)
            : base(loid, strName)
        {
            this.initFactored();
        }

        /// <summary>
        /// Used by LoadFromFile. The section name doubles as its definition text. Unlike the other
        /// constructors it does not call initFactored, so Fillets stays false unless set later.
        /// </summary>
        protected StructPropSec(string name, string material, string tclass, string finish, TEKLABeam.TeklaType type, TEKLAPart.CastUnitTypeEnum cast, IfcCardinalPointReference ip)
            : base(name, material, tclass, finish)
        {
            this.insertPoint = ip;
            this.definition = name;
            this.castUnitType = cast;
            this.teklaType = type;
        }

        public StructPropSec(int ID, string name, string material, TYPE type, double cost)
            : base(ID, name, material)
        {
            this.cost = cost;
            this.initFactored();
        }

        internal StructPropSec(int loid, string strName, string strType)
            : base(loid, strName, strType)
        {
            this.initFactored();
        }

        /// <summary>
        /// Builds an explicit section from analysis values. The call this(loid, strName, mat)
        /// resolves to the three-string constructor, so mat arrives there as strType.
        /// </summary>
        internal StructPropSec(int loid, string strName, string mat, double A, double I1, double I2, double J, double AShearWeb, double AShearFlange)
            : this(loid, strName, mat)
        {
            this.initFactored();
            this.Description = "User Defined";
            this.mIsExplicit = true;
            // The shear arguments are fractions of the area and are multiplied by A here. For
            // example, A = 0.01 with AShearWeb = 0.5 stores 0.005.
            this.baseProperties = new StructBaseProperties(strName, A, I1, I2, J, AShearWeb * A, AShearFlange * A);
        }

        /// <summary>
        /// May parse through initSection(false). It returns false whenever no shape can be parsed.
        /// </summary>
        internal virtual bool IsCatalogueSection()
        {
            if (!this.sectionInitialized)
            {
                this.initSection(false);
            }
            return this.baseProperties != null && this.baseProperties.mIsCatalogue;
        }

        /// <summary>
        /// Removes "O.D." and one looked-up resource string, then splits the rest at its first
        /// non-letter into a letter prefix and a remainder. The result is stored through Def, which
        /// clears the explicit flag and sectionInitialized. Input that becomes empty after
        /// stripping leaves everything unchanged.
        /// </summary>
        internal virtual void ParseDefinition(string value)
        {
            var text = value.Replace("O.D.", "");
            text = text.Replace(StringResources.LookupString(18310), "");
            if (text == "")
            {
                return;
            }
            string text2 = "";
            string text3 = "";
            int length = text.Length;
            for (int i = 0; i < length; i++)
            {
                char c = text[i];
                if (!char.IsLetter(c))
                {
                    text3 = text.Substring(i);
                    break;
                }
                text2 += c.ToString();
            }
            // A prefix starting with PL, in any case, is reduced to PL and its extra letters move
            // behind the numbers. For example, "PLA12" gives text2 "PLA" and text3 "12", then text
            // "PL12A", and Def becomes "CAPTION=CHSPLO.D.PL12A".
            if (text2.StartsWith("PL", true, CultureInfo.CurrentCulture))
            {
                text = "PL" + text3 + text2.Substring(2);
                text2 = "PL";
            }
            this.Def = "CAPTION=CHS" + text2 + "O.D." + text;
            this.definitionValid = true;
        }

        /// <summary>
        /// Forces a full re-parse, because initSection only parses when baseProperties is null.
        /// </summary>
        internal virtual void ClearSection()
        {
            this.sectionInitialized = false;
            this.baseProperties = null;
        }

        /// <summary>
        /// Parses if needed, with geometry generation off, then asks the shape to recompute its
        /// derived attributes. It does nothing when no shape can be parsed.
        /// </summary>
        internal void UpdateAttributes()
        {
            if (!this.sectionInitialized)
            {
                this.initSection(false);
            }
            if (this.baseProperties != null)
            {
                this.baseProperties.computeAttributes();
            }
        }

        /// <summary>
        /// Derives definition text from Name only. It does not build baseProperties, and it sets
        /// definitionValid so that initSection will later parse the result. Both lookup lists are
        /// rebuilt on every call.
        /// </summary>
        internal void ParseSectionName()
        {
            var list = new List<string>();
            list.AddRange(new[]
            {
                "STD2X1/8",
                "STD2X5/32",
                "STD2X3/16",
                "STD2X7/32",
                "STD2X1/4",
                "STD2X5/16",
                "EXT212X3/4",
                "EXT212X326",
                "EXT212X375",
                "EXT212X409",
                "EXT212X430",
                "EXT212X4/8",
                "EXT212X4/16",
                "EXT212X4/8",
                "EXT212X4/16",
                "EXT212X5/0",
                "XXS212X1414",
                "XXS212X2172",
                "XXS212X276",
                "XXS212X4/8",
                "XXS212X6/8",
                "EXT300X1/2",
                "EXT300X11/16",
                "EXT312X3/4",
                "EXT312X1",
                "STD3300X3/16",
                "XS300X1/4",
                "STD300X3/16",
                "STD300X5/16",
                "XS300X5/16",
                "STD300X3/8",
                "STD300X7/16",
                "XS300X3/8",
                "STD300X1/2",
                "XS300X11/32",
                "XS300X7/8",
                "XXS300X15/16",
                "XXS300X30/8",
                "XXS300X37/8",
                "XXS300X4/0",
                "XXS300X403",
                "XXS300X5/16",
                "XXS300X13/16",
                "EXT400X7/8",
                "EXT400X12",
                "EXT44X1/0",
                "EXT4400X2",
                "XS400X326",
                "XS400X375",
                "XS400X426",
                "25",
                "32",
                "40",
                "50",
                "65",
                "80",
                "90",
                "100",
                "113",
                "125",
                "140",
                "141",
                "150",
                "165",
                "168",
                "200",
                "219",
                "250"
            });
            // Matched to the first list by position: a name equal to the first list's entry at
            // index k is replaced by this list's entry at index k before further parsing.
            var list2 = new List<string>();
            list2.AddRange(new[]
            {
                "25",
                "32",
                "421",
                "438",
                "425",
                "438",
                "38",
                "425",
                "538",
                "50",
                "432",
                "457",
                "434",
                "463",
                "65",
                "438",
                "483",
                "5",
                "489",
                "575",
                "63",
                "71",
                "75",
                "95",
                "100",
                "1215",
                "125",
                "35",
                "140",
                "150",
                "16",
                "193",
                "79",
                "7",
                "219",
                "225",
                "2575",
                "275",
                "323",
                "34",
                "355",
                "4137",
                "45",
                "559",
                "6625",
                "712",
                "7625",
                "813",
                "88",
                "8625",
                "9125",
                "5",
                "9625",
                "1014",
                "5",
                "10625",
                "1118",
                "75",
                "11625",
                "120",
                "127",
                "133",
                "1375",
                "139",
                "14625",
                "1575",
                "157",
                "165",
                "169",
                "1775",
                "18",
                "183",
                "20",
                "2075",
                "215",
                "225",
                "23625",
                "2375",
                "24625",
                "26",
                "27",
                "2775",
                "28",
                "29",
                "3075",
                "32",
                "325",
                "35",
                "36",
                "3625",
                "3775",
                "4",
                "4125",
                "43",
                "4375",
                "4525",
                "4625",
                "875",
                "515",
                "525",
                "5375",
                "55",
                "565",
                "575",
                "585",
                "5975",
                "6125",
                "635",
                "26",
                "285",
                "65",
                "8475",
                "865",
                "885",
                "2775",
                "26",
                "3375",
                "335",
                "34",
                "2775",
                "28",
                "2125",
                "22",
                "2075",
                "22",
                "255",
                "2075",
                "35.5",
                "2375",
                "2475"
            });
            // "O.D." is dropped everywhere in the name before any test.
            string text = this.Name.Replace("O.D.", "");
            // Names ending in "MM", ignoring case, are treated as CHS dimensions with that suffix
            // removed.
            if (text.EndsWith("MM", true, CultureInfo.CurrentCulture))
            {
                this.definitionValid = true;
                // For example, "168x5mm" becomes "CHS 168x5". This branch adds no "CAPTION="
                // prefix, unlike the others.
                this.definition = "CHS " + text.Substring(0, text.Length - 2);
                return;
            }
            string text2 = "";
            string text3 = "";
            // The lookup is an exact, case-sensitive match on the whole stripped name.
            int num = list.IndexOf(text);
            if (num >= 0)
            {
                text = list2[num];
            }
            // Splitting on '-', '+' or '/' that yields exactly two integer parts builds a caption
            // with the parts swapped. For example, "5/168" gives "CAPTION=CHS168X5".
            string[] array = text.Split("-+/".ToCharArray());
            if (array.GetUpperBound(0) == 1 && int.TryParse(array[0], out var num2) && int.TryParse(array[1], out var num3))
            {
                this.definition = "CAPTION=CHS" + num3.ToString() + "X" + num2.ToString();
                this.definitionValid = true;
                return;
            }
            // Turns the multiplication sign into a plain x and removes spaces, so later prefix and
            // suffix tests see compact text.
            text = text.Replace("⨯", "x");
            text = text.Replace(" ", "");
            // A leading HSS, in any case, is replaced by CHS. A trailing HSS is removed and CHS is
            // put in front, so "6x0.25HSS" becomes "CHS6x0.25". The two tests after these treat
            // two more three-character suffixes the same way.
            if (text.StartsWith("HSS", true, CultureInfo.CurrentCulture))
            {
                text = "CHS" + text.Substring(3);
            }
            if (text.EndsWith("HSS", true, CultureInfo.CurrentCulture))
            {
                text = "CHS" + text.Substring(0, text.Length - 3);
            }
            if (text.EndsWith("м1м", true, CultureInfo.CurrentCulture))
            {
                text = "CHS" + text.Substring(0, text.Length - 3);
            }
            if (text.EndsWith("мYм", true, CultureInfo.CurrentCulture))
            {
                text = "CHS" + text.Substring(0, text.Length - 3);
            }
            // Same split as in ParseDefinition: letters before the first non-letter go to text2,
            // and everything from that character on goes to text3.
            for (int j = 0; j < text.Length; j++)
            {
                char c = text[j];
                if (!char.IsLetter(c))
                {
                    text3 = text.Substring(j);
                    break;
                }
                text2 += c.ToString();
            }
            // As with PL in ParseDefinition, extra letters after CH move behind the numbers. For
            // example, "CHS168x5" gives text "CH168x5S" and the definition "CAPTION=CH CH168x5S".
            if (text2.StartsWith("CH", true, CultureInfo.CurrentCulture))
            {
                text = "CH" + text3 + text2.Substring(2);
                text2 = "CH";
            }
            else if (text2.StartsWith("TS", true, CultureInfo.CurrentCulture))
            {
                int num4 = text3.LastIndexOf('x');
                text = "TS" + text3.Substring(0, num4 + 1) + text3;
                text2 = "TS";
            }
            // Stored as "CAPTION=", the letter prefix, a space and the rewritten text, and flagged
            // valid so initSection will parse it.
            this.definition = "CAPTION=" + text2 + " " + text;
            this.definitionValid = true;
        }

        /// <summary>
        /// Fills baseProperties from text and optionally builds its cross-section geometry. Callers
        /// that need curves, meshes or breps pass true, and callers that only need properties pass
        /// false.
        /// </summary>
        public virtual void initSection(bool genGeometry)
        {
            var text = this.Name;
            // Set before any early return, so a call with false leaves the section marked
            // uninitialized and the next geometry request runs initSection again.
            this.sectionInitialized = genGeometry;
            // Sections with a negative ID and explicit sections stop here. The flag above is still
            // updated.
            if (this.ID < 0)
            {
                return;
            }
            if (this.mIsExplicit)
            {
                return;
            }
            // Parses only when no shape exists yet and the definition is flagged valid and
            // non-empty. If the definition text does not parse, Name is tried as a second source.
            if (this.baseProperties == null && this.definitionValid && !string.IsNullOrEmpty(this.definition))
            {
                this.baseProperties = StructBaseProperties.Parse(this.definition);
                if (this.baseProperties == null)
                {
                    if (!string.IsNullOrEmpty(text))
                    {
                        this.baseProperties = StructBaseProperties.Parse(text);
                    }
                }
            }
            // Exceptions from geometry generation are swallowed. A missing shape is reported
            // through printMessage with the section ID and Def.
            if (genGeometry)
            {
                try
                {
                    if (this.baseProperties != null)
                    {
                        this.baseProperties.genGeomXSect(false, 0.0001);
                    }
                    else
                    {
                        valleBex.printMessage("Section " + this.ID + " has no geometry " + this.Def);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Wraps the single material profile from GetMaterialProfile in a set named after the
        /// section.
        /// </summary>
        internal virtual IfcMaterialProfileSet GetMaterialProfileSet(DatabaseIfc db, IfcMaterial mat)
        {
            return new IfcMaterialProfileSet(Name, GetMaterialProfile(db, mat));
        }

        /// <summary>
        /// Builds the profile definition at the database's ScaleSI. It returns null only when no
        /// shape can be parsed.
        /// </summary>
        internal IfcMaterialProfile GetMaterialProfile(DatabaseIfc db, IfcMaterial mat)
        {
            if (!this.sectionInitialized)
            {
                this.initSection(false);
            }
            if (this.baseProperties == null)
            {
                return null;
            }
            var ifcProfileDef = this.baseProperties.CreateProfileDef(db, Name, db.ScaleSI, new List<int>());
            if (ifcProfileDef != null)
            {
                return new IfcMaterialProfile(Name, mat, ifcProfileDef);
            }
            // When no profile definition could be built but a material exists, the material
            // profile is still created, with a null profile definition.
            if (mat != null)
            {
                return new IfcMaterialProfile(Name, mat, ifcProfileDef);
            }
            // With neither a profile definition nor a material, only a bare named material profile
            // is added to the database.
            return new IfcMaterialProfile(db)
            {
                Name = Name
            };
        }

        /// <summary>
        /// Extends the base name with "; Geometry(" followed by Def, which can trigger the
        /// catalogue and explicit checks in Def's getter.
        /// </summary>
        protected override string genName(int prefixLength)
        {
            return base.genName(prefixLength) + "; Geometry(" + this.Def;
        }

        /// <summary>
        /// Builds the block name that GetInstanceDefinition looks up. It joins mPrefix, "Profile "
        /// plus ID, Name with "\~" turned into "~", Def and the insertion point with '|'. An
        /// uncapped section adds one looked-up tag and a mesh section adds "MESH". For example, ID
        /// 7 named IPE200 with Def IPE200 at MID gives mPrefix + "|Profile 7|IPE200|IPE200|MID".
        /// </summary>
        internal string BuildInstanceName()
        {
            var c = '|';
            var text = mPrefix + c + "Profile " + ID + c + Name.Replace("\\~", "~") + c + Def + c + insertPoint;
            if (!Cap)
            {
                text += c + StringResources.LookupString(60435);
            }
            if (Mesh)
            {
                text += c + "MESH";
            }
            return text;
        }

        /// <summary>
        /// Cached in mDepth. The cache is trusted only when positive, so a depth of 0 is queried
        /// again on every call. With no shape, the cached value, initially 0, is returned.
        /// </summary>
        internal double GetDepth()
        {
            var num = mDepth;
            if (num > 0.0)
            {
                return mDepth;
            }
            if (!sectionInitialized)
            {
                initSection(true);
            }
            if (baseProperties != null)
            {
                mDepth = baseProperties.getDepth();
            }
            return mDepth;
        }

        /// <summary>
        /// The section's width, the dimension across its depth; cached like GetDepth.
        /// </summary>
        internal double GetSecondaryDepth()
        {
            var num = mWidth;
            if (num > 0.0)
            {
                return mWidth;
            }
            if (!sectionInitialized)
            {
                initSection(true);
            }
            // With no parsable shape the result stays at its cached value, initially 0.
            if (baseProperties != null)
            {
                mWidth = baseProperties.getWidth();
            }
            return mWidth;
        }

        /// <summary>
        /// Returns the outer loop at the section's own insertion point, in SI units, with fillets
        /// as set. It returns null when no shape can be parsed.
        /// </summary>
        internal Curve GetOuterProfileCurve()
        {
            if (!sectionInitialized)
            {
                initSection(true);
            }
            if (baseProperties != null)
            {
                return baseProperties.getOuterProfileCurveSI(insertPoint, Fillets);
            }
            return null;
        }

        /// <summary>
        /// DEFAULT means the section's own insertPoint, and any other value overrides it for this
        /// call only.
        /// </summary>
        internal Mesh GetMesh(IfcCardinalPointReference cpr)
        {
            var ip = cpr;
            if (cpr == IfcCardinalPointReference.DEFAULT)
            {
                ip = insertPoint;
            }
            if (!sectionInitialized)
            {
                initSection(true);
            }
            if (baseProperties != null)
            {
                return baseProperties.getMesh(ip, Cap, Fillets);
            }
            return null;
        }

        /// <summary>
        /// Same insertion-point rule as GetMesh, returning a brep built with the Cap and Fillets
        /// settings.
        /// </summary>
        internal Brep GetBrep(IfcCardinalPointReference cpr)
        {
            var ip = cpr;
            if (cpr == IfcCardinalPointReference.DEFAULT)
            {
                ip = insertPoint;
            }
            if (!sectionInitialized)
            {
                initSection(true);
            }
            if (baseProperties != null)
            {
                return baseProperties.GetBrep(ip, Cap, Fillets);
            }
            return null;
        }

        internal List<Curve> GetProfileCurves()
        {
            return GetProfileCurvesAt(IfcCardinalPointReference.DEFAULT);
        }

        /// <summary>
        /// Returns all profile loops in SI units. DEFAULT means the section's insertPoint. It
        /// returns null when no shape can be parsed.
        /// </summary>
        internal List<Curve> GetProfileCurvesAt(IfcCardinalPointReference cpr)
        {
            if (!sectionInitialized)
            {
                initSection(true);
            }
            if (baseProperties != null)
            {
                return baseProperties.getProfileCurvesSI(cpr == IfcCardinalPointReference.DEFAULT ? insertPoint : cpr, Fillets);
            }
            return null;
        }

        internal Brep GetFace()
        {
            GetProfileCurvesAt(IfcCardinalPointReference.DEFAULT);
            return null;
        }

        /// <summary>
        /// Lookup runs in three stages: the cached bInstanceDef, then an existing document block
        /// with the name from BuildInstanceName, then a newly created block. Nothing in this class
        /// resets bInstanceDef, so once set, the same definition is returned for the life of the
        /// object even if Cap, Mesh or Def change.
        /// </summary>
        internal InstanceDefinition GetInstanceDefinition(RhinoDoc doc)
        {
            if (bInstanceDef != null)
            {
                return bInstanceDef;
            }
            if (!sectionInitialized)
            {
                initSection(true);
            }
            if (baseProperties == null)
            {
                return null;
            }
            var text = BuildInstanceName();
            var instanceDefinition = doc.InstanceDefinitions.Find(text, false);
            if (instanceDefinition != null)
            {
                bInstanceDef = instanceDefinition;
                return instanceDefinition;
            }
            // Layer index for the new block, read from mInd3DLayer.
            var num = get3DLayer(doc);
            RhinoObject rhinoObject;
            // The shape is first added to the document as a normal object, either a mesh or a brep
            // according to Mesh, and that object is then turned into a block. If the add fails,
            // Find gives null and the method returns null.
            if (Mesh)
            {
                var mesh = baseProperties.getMesh(insertPoint, Cap, Fillets);
                var guid = doc.Objects.AddMesh(mesh);
                rhinoObject = doc.Objects.Find(guid);
            }
            else
            {
                var brep = baseProperties.GetBrep(insertPoint, Cap, Fillets);
                var guid = doc.Objects.AddBrep(brep);
                rhinoObject = doc.Objects.Find(guid);
            }
            if (rhinoObject == null)
            {
                return null;
            }
            SolviFen.SolviFen.CreateInstanceDefinition(doc, rhinoObject, text, num);
            // The new definition is found again by name, so any block name change must be made in
            // BuildInstanceName to keep lookups consistent.
            bInstanceDef = doc.InstanceDefinitions.Find(text);
            return bInstanceDef;
        }

        /// <summary>
        /// Only text beginning with "CAPTION", in the current culture's case-sensitive comparison,
        /// is accepted. baseProperties and sectionInitialized are left as they are.
        /// </summary>
        internal bool TryApplyDefinition(string value)
        {
            if (value.StartsWith("CAPTION"))
            {
                definition = value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces the section properties, preferring a catalogue parse of name. Otherwise it
        /// copies sb with its dimensions multiplied by scale. For example, h = 0.2 with scale = 1.5
        /// gives 0.3.
        /// </summary>
        internal bool TrySetProperties(StructBaseProperties sb, string name, double scale)
        {
            // Both flags are cleared first. After a successful catalogue parse the old definition
            // text stays but is marked invalid, so initSection will not parse it again.
            sectionInitialized = false;
            definitionValid = false;
            var structBaseProperties = StructBaseProperties.Parse(name);
            if (structBaseProperties != null)
            {
                baseProperties = structBaseProperties;
                return true;
            }
            // The first type test that matches decides the branch. If one of these types derives
            // from another, it must be tested before its base to keep its own branch. Welded boxes
            // are stored as given, without scaling or copying.
            var structWeldedBox = sb as StructWeldedBox;
            if (structWeldedBox != null)
            {
                baseProperties = structWeldedBox;
                definition = baseProperties.ToString();
                return true;
            }
            var structIProperties = sb as StructIProperties;
            if (structIProperties != null)
            {
                baseProperties = new StructIProperties(name, structIProperties.h * scale, structIProperties.b * scale, structIProperties.tw * scale, structIProperties.tf * scale, structIProperties.r * scale);
                definition = baseProperties.ToString();
                return true;
            }
            var structRHSProperties = sb as StructRHSProperties;
            if (structRHSProperties != null)
            {
                // The last argument is derived as (r - tw) * scale. For example, r = 0.01, tw =
                // 0.004 and scale = 1 give 0.006.
                baseProperties = new StructRHSProperties(name, structRHSProperties.h * scale, structRHSProperties.b * scale, structRHSProperties.tw * scale, structRHSProperties.tf * scale, structRHSProperties.r * scale, (structRHSProperties.r - structRHSProperties.tw) * scale);
                definition = baseProperties.ToString();
                return true;
            }
            var structRectProperties = sb as StructRectProperties;
            if (structRectProperties != null)
            {
                baseProperties = new StructRectProperties(name, structRectProperties.h * scale, structRectProperties.b * scale);
                definition = baseProperties.ToString();
                return true;
            }
            var structAngleDoubleProperties = sb as StructAngleDoubleProperties;
            if (structAngleDoubleProperties != null)
            {
                // Double angles, and double channels below, are copied without scaling. The
                // definition is set to a fixed label and flagged invalid, so initSection never
                // tries to parse that label.
                baseProperties = new StructAngleDoubleProperties(structAngleDoubleProperties);
                definition = "DoubleAngle";
                definitionValid = false;
                return true;
            }
            var structAngleProperties = sb as StructAngleProperties;
            if (structAngleProperties != null)
            {
                baseProperties = new StructAngleProperties(name, structAngleProperties.h * scale, structAngleProperties.b * scale, structAngleProperties.tw * scale, structAngleProperties.tf * scale, structAngleProperties.r * scale, structAngleProperties.er * scale);
                definition = baseProperties.ToString();
                return true;
            }
            var structChannelDoubleProperties = sb as StructChannelDoubleProperties;
            if (structChannelDoubleProperties != null)
            {
                baseProperties = new StructChannelDoubleProperties(structChannelDoubleProperties);
                definition = "DoubleChannel";
                definitionValid = false;
                return true;
            }
            var structCProperties = sb as StructCProperties;
            if (structCProperties != null)
            {
                baseProperties = new StructCProperties(name, structCProperties.h * scale, structCProperties.b * scale, structCProperties.bld * scale, structCProperties.tw * scale, structCProperties.r * scale);
                definition = baseProperties.ToString();
                return true;
            }
            var structChannelProperties = sb as StructChannelProperties;
            if (structChannelProperties != null)
            {
                baseProperties = new StructChannelProperties(name, structChannelProperties.h * scale, structChannelProperties.b * scale, structChannelProperties.tw * scale, structChannelProperties.tf * scale, structChannelProperties.r * scale, structChannelProperties.er * scale);
                definition = baseProperties.ToString();
                return true;
            }
            var structCHSProperties = sb as StructCHSProperties;
            if (structCHSProperties != null)
            {
                baseProperties = new StructCHSProperties(name, structCHSProperties.d * scale, structCHSProperties.t * scale);
                definition = baseProperties.ToString();
                return true;
            }
            var structCircProperties = sb as StructCircProperties;
            if (structCircProperties != null)
            {
                baseProperties = new StructCircProperties(name, structCircProperties.d * scale);
                definition = baseProperties.ToString();
                return true;
            }
            var structTapIProperties = sb as StructTapIProperties;
            if (structTapIProperties != null)
            {
                baseProperties = new StructTapIProperties(name, structTapIProperties.d * scale, structTapIProperties.bw1 * scale, structTapIProperties.bf1 * scale, structTapIProperties.tf1 * scale, structTapIProperties.tw1 * scale, structTapIProperties.tf2 * scale, structTapIProperties.bf2 * scale);
                definition = baseProperties.ToString();
                return true;
            }
            var structTapTeeProperties = sb as StructTapTeeProperties;
            if (structTapTeeProperties != null)
            {
                baseProperties = new StructTapTeeProperties(name, structTapTeeProperties.d * scale, structTapTeeProperties.bw1 * scale, structTapTeeProperties.bw2 * scale, structTapTeeProperties.tf1 * scale, structTapTeeProperties.tf3 * scale);
                definition = baseProperties.ToString();
                return true;
            }
            var structUserCurveProperties = sb as StructUserCurveProperties;
            if (structUserCurveProperties != null)
            {
                // User-curve and polygon shapes are copied without scaling, and their own text
                // becomes the definition.
                baseProperties = new StructUserCurveProperties(structUserCurveProperties);
                definition = sb.ToString();
                return true;
            }
            var structPoly = sb as StructPoly;
            if (structPoly != null)
            {
                baseProperties = new StructPoly(structPoly);
                definition = structPoly.ToString();
                return true;
            }
            // A null input fails. Any other unhandled shape type is stored by reference, unscaled.
            if (sb == null)
            {
                return false;
            }
            baseProperties = sb;
            definition = sb.ToString();
            return true;
        }

        /// <summary>
        /// Accepts a planar curve or a single-face brep. Any other input returns false after both
        /// flags have been cleared. The input is duplicated before any transform, so the caller's
        /// geometry is not changed.
        /// </summary>
        internal bool TrySetFromGeometry(GeometryBase geomIn, double tol, double angleTol)
        {
            sectionInitialized = false;
            definitionValid = false;
            if (geomIn is Curve)
            {
                var curve = (Curve)geomIn;
                curve = curve.DuplicateCurve();

                if (!curve.TryGetPlane(out var plane))
                {
                    return false;
                }
                // A circle within tol becomes a solid circle of that diameter with an empty name.
                // Other closed shapes continue below.
                if (curve.IsCircle(tol))
                {
                    if (curve.TryGetCircle(out var circle))
                    {
                        baseProperties = new StructCircProperties("", circle.Diameter);
                        definition = baseProperties.ToString();
                        return true;
                    }
                }
                // The profile is expected in the world YZ plane, with its normal along X and
                // origin X within tol. Otherwise a curve lying in world XY at Z = 0 is remapped
                // between world XY and world YZ, and any other plane is remapped between its own
                // plane and world YZ.
                if (Math.Abs(plane.OriginX) > tol || plane.ZAxis.IsParallelTo(Vector3d.XAxis, angleTol) == 0)
                {
                    if (Math.Abs(plane.OriginZ) < tol && plane.ZAxis.IsParallelTo(Vector3d.ZAxis, angleTol) != 0)
                    {
                        curve.Transform(Transform.ChangeBasis(Plane.WorldYZ, Plane.WorldXY));
                    }
                    else
                    {
                        curve.Transform(Transform.ChangeBasis(Plane.WorldYZ, plane));
                    }
                }
                // A rectangle gives a Point2d of its sizes, or Point2d.Unset if it is not one. Y
                // is passed as the first size (h) and X as the second (b).
                var p = ZenviNia.Geometry.BasicOpenNurbs.GetRectangleDimensions(curve, tol);
                if (p != Point2d.Unset)
                {
                    baseProperties = new StructRectProperties("", p.Y, p.X);
                    definition = baseProperties.ToString();
                    return true;
                }
                // Any other planar curve is simplified and kept as a user-curve shape under the
                // section's Name. It is flagged invalid so initSection will not replace it.
                curve = CurveConverter.SimplifyCurve(curve, tol, 2.0 * tol, angleTol, false);
                baseProperties = new StructUserCurveProperties(Name, new List<Curve> { curve });
                definitionValid = false;
                return true;
            }
            else
            {
                if (!(geomIn is Brep))
                {
                    return false;
                }
                Brep brep = (geomIn as Brep);
                // Only single-face breps are accepted, because the face's edge loops become the
                // profile.
                if (brep.Faces.Count != 1)
                {
                    return false;
                }
                brep = (brep.DuplicateBrep());
                // Shrinking trims the face surface to its boundary before the plane test.
                brep.Faces.ShrinkFaces();
                if (!brep.Faces[0].TryGetPlane(out Plane plane, tol))
                {
                    return false;
                }
                if (Math.Abs(plane.OriginX) > tol || plane.ZAxis.IsParallelTo(Vector3d.XAxis, angleTol) == 0)
                {
                    if (Math.Abs(plane.OriginZ) < tol && plane.ZAxis.IsParallelTo(Vector3d.ZAxis, angleTol) != 0)
                    {
                        brep.Transform(Transform.ChangeBasis(Plane.WorldYZ, Plane.WorldXY));
                    }
                    else
                    {
                        brep.Transform(Transform.ChangeBasis(Plane.WorldYZ, plane));
                    }
                }
                // All edges of the face are duplicated and joined into loops within tol.
                var array = brep.Faces[0].AdjacentEdges();
                var list = new List<Curve>(array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    list.Add(brep.Edges[array[i]].DuplicateCurve());
                }
                var array2 = Curve.JoinCurves(list, tol);
                int num = 0;
                // The longest loop becomes the outer boundary. For example, joined loops of length
                // 0.8 and 0.2 make index 0 the outer loop. It is oriented one way and placed
                // first, and every other loop is oriented the other way as an inner loop.
                var crv = array2[0];
                array2[0] = crv;
                double length = crv.GetLength();
                for (int i = 1; i < array2.Length; i++)
                {
                    crv = array2[i];
                    crv = CurveConverter.SimplifyCurve(crv, tol, 2.0 * tol, angleTol, false);
                    array2[i] = crv;
                    double length2 = crv.GetLength();
                    if (length2 > length)
                    {
                        length = length2;
                        num = i;
                    }
                }
                var list2 = new List<Curve>();
                crv = CurveConverter.OrientCurve(array2[num], false);
                list2.Add(crv);

                for (int ii = 0; ii < array2.Length; ii++)
                {
                    if (ii != num)
                    {
                        crv = CurveConverter.OrientCurve(array2[ii], true);
                        list2.Add(crv);
                    }
                }
                baseProperties = new StructUserCurveProperties(Name, list2);
                definitionValid = false;
            }
            return true;
        }

        /// <summary>
        /// Like GetProfileCurvesAt at the section's insertPoint, but passes xy through to the
        /// shape's own getProfileCurves.
        /// </summary>
        internal List<Curve> GetProfileCurvesInPlane(Vector2d xy)
        {
            if (!sectionInitialized)
            {
                initSection(true);
            }
            if (baseProperties != null)
            {
                return baseProperties.getProfileCurves(insertPoint, Fillets, xy);
            }
            return null;
        }

        /// <summary>
        /// Reads a profile description file and registers the result as a precast beam section in
        /// the model. It returns null when the file is missing, when it holds only blank lines,
        /// when its second non-blank line does not start with "TRIBON_PROFILE", or when it has no
        /// points. The parser reads by line position, so the expected layout must match exactly.
        /// </summary>
        internal static StructPropSec LoadFromFile(string strProfile, string material, string tclass, string finish, StructureModel model)
        {
            if (!File.Exists(strProfile))
            {
                var message = "Unable to open file " + strProfile;
                valleBex.printMessage(message);
                return null;
            }
            // The file is read as Windows-1252 text.
            using (var streamReader = new StreamReader(strProfile, Encoding.GetEncoding("Windows-1252")))
            {
                // The first non-blank line is read and discarded. Blank lines before it are
                // skipped, and reaching the end returns null.
                var item = streamReader.ReadLine();
                while (item == "")
                {
                    item = streamReader.ReadLine();
                    if (item == null)
                    {
                        return null;
                    }
                }
                item = streamReader.ReadLine();
                while (item == "")
                {
                    item = streamReader.ReadLine();
                    if (item == null)
                    {
                        return null;
                    }
                }
                if (!item.StartsWith("TRIBON_PROFILE"))
                {
                    streamReader.Close();
                    return null;
                }
                // The section name is taken from index 16 of the header line up to the next double
                // quote, so the header must carry the quoted name at that fixed column.
                var text = item.Substring(16, item.IndexOf('"', 16) - 16);
                // The next three lines are skipped unread. The two loops after them then advance
                // to the second line whose trimmed text starts with "<PROFILE_POINT>".
                streamReader.ReadLine();
                streamReader.ReadLine();
                streamReader.ReadLine();
                for (item = streamReader.ReadLine(); !item.Trim().StartsWith("<PROFILE_POINT>"); item = streamReader.ReadLine())
                {
                }
                for (item = streamReader.ReadLine(); !item.Trim().StartsWith("<PROFILE_POINT>"); item = streamReader.ReadLine())
                {
                }
                // Blank lines are skipped and two more lines are read, so the current line must
                // then be the first point entry.
                do
                {
                    item = streamReader.ReadLine();
                }
                while (item == "");
                item = streamReader.ReadLine();
                item = streamReader.ReadLine();
                var polyCurve = new PolyCurve();
                var list = new List<Curve>();
                Point3d origin = Point3d.Origin;
                Point3d origin2 = Point3d.Origin;
                bool flag = true;
                var list2 = new List<SectionPoint>();
                while (item.Trim().StartsWith("<POINT>"))
                {
                    // Each value line is read as key=value followed by one closing character,
                    // which is dropped. For example, "ID=12>" yields 12.
                    var num = item.IndexOf('=');
                    item = item.Substring(num + 1, item.Length - num - 2);
                    int id = int.Parse(item);
                    streamReader.ReadLine();
                    item = streamReader.ReadLine();
                    num = item.IndexOf('=');
                    item = item.Substring(num + 1, item.Length - num - 2);
                    double num2 = double.Parse(item, CultureInfo.InvariantCulture);
                    item = streamReader.ReadLine();
                    num = item.IndexOf('=');
                    item = item.Substring(num + 1, item.Length - num - 2);
                    double num3 = double.Parse(item, CultureInfo.InvariantCulture);
                    // The first coordinate becomes -Y and the second becomes Z, both converted
                    // from millimetres to metres. For example, 150 and 300 give (0, -0.15, 0.3).
                    var pt = new Point3d(0.0, -num2 / 1000.0, num3 / 1000.0);
                    item = streamReader.ReadLine();
                    // The point type is the two characters just before the last one. For example,
                    // "TYPE=20>" yields 20.
                    item = item.Substring(item.Length - 3, 2);
                    list2.Add(new SectionPoint(id, pt, int.Parse(item.Trim()), 0.0, 0.0));
                    // Four lines per point are skipped before testing for the next "<POINT>"
                    // entry.
                    item = streamReader.ReadLine();
                    item = streamReader.ReadLine();
                    item = streamReader.ReadLine();
                    item = streamReader.ReadLine();
                }
                if (list2.Count == 0)
                {
                    return null;
                }
                // Points are joined into loops in file order. origin tracks the current end,
                // origin2 the start of the current loop, and flag means the next type-0 point
                // starts a new loop.
                SectionPoint previous = null;

                for (int ii = 0; ii < list2.Count; ii++)
                {
                    var current = list2[ii];
                    // A gap in point IDs closes the current loop and starts a new one. For
                    // example, IDs 1, 2, 3, 1001, 1002 split after 3, which matches the numbering
                    // BuildDescription writes for holes.
                    if (ii > 0 && current.index > previous.index + 1)
                    {
                        if (!polyCurve.IsClosed)
                        {
                            polyCurve.Append(new Line(origin, origin2));
                        }
                        list.Add(polyCurve);
                        polyCurve = new PolyCurve();
                        flag = true;
                    }
                    switch (current.pointType)
                    {
                        // Type 0 is a plain vertex: the first one in a loop sets the loop start,
                        // and each later one adds a straight segment.
                        case 0:
                            if (flag)
                            {
                                origin2 = (origin = current.point);
                                flag = false;
                            }
                            else
                            {
                                polyCurve.Append(new Line(origin, current.point));
                                origin = current.point;
                            }
                            break;
                        // Type 20 adds an arc that starts tangent to the previous segment. If the
                        // next point has the next ID it is consumed as the arc end. Otherwise the
                        // arc closes back to the loop start.
                        case 20:
                        {
                            var to = origin2;
                            previous = current;
                            if (ii + 1 < list2.Count && list2[ii + 1].index == current.index + 1)
                            {
                                current = list2[++ii];
                                to = current.point;
                            }
                            var curve = polyCurve.SegmentCurve(polyCurve.SegmentCount - 1);
                            polyCurve.Append(new Arc(origin, curve.TangentAtEnd, to));
                            origin = to;
                            break;
                        }
                        // Type 40 adds an arc through this point. Like type 20, it ends at the
                        // next consecutive point, which is consumed, or else at the loop start.
                        case 40:
                        {
                            var point2 = origin2;
                            previous = current;
                            if (ii + 1 < list2.Count && list2[ii + 1].index == current.index + 1)
                            {
                                current = list2[++ii];
                                point2 = current.point;
                            }
                            polyCurve.Append(new Arc(origin, previous.point, point2));
                            origin = point2;
                            break;
                        }
                    }
                    previous = current;
                }
                // An open last loop is closed with a straight line back to its start before it is
                // stored.
                if (!polyCurve.IsClosed)
                {
                    polyCurve.Append(new Line(origin, origin2));
                }
                list.Add(polyCurve);
                // The result is registered in the model's section list as a precast beam with the
                // DEFAULT insertion point. It is flagged invalid so initSection will not replace
                // the loaded curves by parsing the name.
                var structPropSec = new StructPropSec(text, material, tclass, finish, TEKLABeam.TeklaType.BEAM, TEKLAPart.CastUnitTypeEnum.PRECAST, IfcCardinalPointReference.DEFAULT)
                {
                    baseProperties = new StructUserCurveProperties(text, list)
                };
                structPropSec.definitionValid = false;
                model.Data.Sections.Add(structPropSec);
                structPropSec.insertPoint = IfcCardinalPointReference.DEFAULT;
                structPropSec.isFromFile = true;
                return structPropSec;
            }
        }

        /// <summary>
        /// Writes the section as profile-point text, with '^' between entries. It sets Fillets
        /// first and returns a fixed message when there is no shape.
        /// </summary>
        internal string BuildDescription(double tolerance, bool reverse)
        {
            initFactored();
            if (baseProperties == null)
            {
                return "PROFILE could not be created due to missing dimensions";
            }
            var curve = baseProperties.getOuterProfileCurveSI(IfcCardinalPointReference.DEFAULT, true);
            curve = CurveConverter.SimplifyCurve(curve, tolerance, 2.0 * tolerance, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians, false);
            var plane = CurveConverter.GetCurvePlane(curve, tolerance, valleBex.DEGREES_TO_RADIANS);
            // The outer loop gets one fixed winding, reversed when its plane normal points toward
            // -X. The reverse argument then flips it once more.
            if (plane.ZAxis.X < 0.0)
            {
                curve.Reverse();
            }
            if (reverse)
            {
                curve.Reverse();
            }
            var boundingBox = curve.GetBoundingBox(true);
            // Sizes come from the bounding box in millimetres: the Z extent is written as Width
            // and the Y extent as Thickness. For example, Z from -0.1 to 0.1 gives "200". The
            // values are left-padded to 42 and 43 characters.
            var text = ((boundingBox.Max.Z - boundingBox.Min.Z) * 1000.0).ToString();
            var text2 = ((boundingBox.Max.Y - boundingBox.Min.Y) * 1000.0).ToString();
            text = text.PadLeft(42);
            text2 = text2.PadLeft(43);
            var text3 = "<PROFILE_BEGIN>^<PROFILE NAME=\"" + Name.ToUpper() + "\" ALT_NAME=\"" + Name + "\" MIRRORED=\"FALSE\">^";
            text3 = text3 + "Width=" + text + " Thickness=" + text2 + "^";
            // A fixed sequence of looked-up resource texts follows. Their order is part of the
            // output layout.
            text3 += StringResources.LookupString(58616);
            text3 += StringResources.LookupString(58485);
            text3 += StringResources.LookupString(58779);
            text3 += StringResources.LookupString(57449);
            text3 += StringResources.LookupString(57844);
            text3 += StringResources.LookupString(57709);
            text3 += StringResources.LookupString(56387);
            text3 += StringResources.LookupString(56782);
            text3 += StringResources.LookupString(56649);
            text3 += StringResources.LookupString(57044);
            text3 += StringResources.LookupString(56913);
            text3 += StringResources.LookupString(57293);
            text3 += StringResources.LookupString(57211);
            text3 += StringResources.LookupString(55947);
            text3 += StringResources.LookupString(55815);
            text3 += StringResources.LookupString(56199);
            text3 += StringResources.LookupString(56123);
            text3 += StringResources.LookupString(54406);
            text3 += StringResources.LookupString(53342);
            text3 += StringResources.LookupString(53714);
            text3 += StringResources.LookupString(53898);
            text3 += StringResources.LookupString(53832);
            text3 = text3 + "<ALTERNATIVE_PROFILE NAME=\"" + Name + "\">^";
            // The outer loop's points are numbered from 1.
            text3 += BuildProfilePoints(curve, 1);
            // Index 0 of the profile curves is skipped here because it was already written as the
            // outer loop. The holes are taken where the outer loop was, not moved by the insert point.
            var list = baseProperties.getProfileCurvesSI(IfcCardinalPointReference.DEFAULT, true);
            if (list != null && list.Count > 1)
            {
                // Holes are wound opposite to the outer loop, reversed when their normal points
                // toward +X, and again if reverse is set. Hole i is numbered from i * 1000 + 1, so
                // hole 1 starts at 1001 and hole 2 at 2001.
                for (int i = 1; i < list.Count; i++)
                {
                    curve = CurveConverter.SimplifyCurve(list[i], tolerance, 2.0 * tolerance, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians, false);
                    plane = CurveConverter.GetCurvePlane(curve, tolerance, valleBex.DEGREES_TO_RADIANS);
                    if (plane.ZAxis.X > 0.0)
                    {
                        curve.Reverse();
                    }
                    if (reverse)
                    {
                        curve.Reverse();
                    }
                    text3 += BuildProfilePoints(curve, i * 1000 + 1);
                }
            }
            text3 += StringResources.LookupString(54267);
            return text3;
        }

        /// <summary>
        /// Writes one entry per vertex in millimetres, with Y and Z rounded to two decimals and
        /// padded to 8 characters, and X written as 0. IDs count up from startId.
        /// </summary>
        private string BuildProfilePoints(Curve profileCurve, int startId)
        {
            var polyline = new Polyline();
            var text = "";
            var num = startId;
            if (profileCurve.TryGetPolyline(out polyline))
            {
                // Any vertex closer than 0.0001 to the last written vertex is not written; the first
                // vertex is always written, even at the origin.
                Point3d empty = Point3d.Unset;
                // The polyline's last vertex is not written; for a closed loop it repeats the
                // first.
                for (var i = 0; i < polyline.Count - 1; i++)
                {
                    var point3d = polyline[i];
                    if (i >= 0 && point3d.DistanceTo(empty) < 0.0001)
                    {
                        continue;
                    }
                    empty = point3d;
                    var text2 = Math.Round(1000.0 * point3d.Y, 2).ToString();
                    var text3 = Math.Round(1000.0 * point3d.Z, 2).ToString();
                    text2 = text2.PadLeft(8);
                    text3 = text3.PadLeft(8);
                    text = text + "<PROFILE_POINT>    ID=" + num + "^     X=   0^     Y=" + text2 + "^     Z=" + text3 + "^      TYPE=0^";
                    text += "</PROFILE_POINT>^";
                    num++;
                }
            }
            else
            {
                // Curves that are not polylines are written only if they are polycurves. The start
                // point is written first, then each segment is written in turn.
                double angleTolerance = RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;
                var polyCurve = profileCurve as PolyCurve;
                if (polyCurve != null)
                {
                    Point3d p = polyCurve.PointAtStart;
                    string text2 = Math.Round(1000.0 * p.Y, 2).ToString();
                    string text3 = Math.Round(1000.0 * p.Z, 2).ToString();
                    text2 = text2.PadLeft(8);
                    text3 = text3.PadLeft(8);
                    text = text + "<PROFILE_POINT>    ID=" + num + "^     X=   0^     Y=" + text2 + "^     Z=" + text3 + "^      TYPE=0^";
                    text += "</PROFILE_POINT>^";
                    num++;
                    bool flag = false;
                    for (var j = 0; j < polyCurve.SegmentCount; j++)
                    {
                        profileCurve = polyCurve.SegmentCurve(j);
                        // Segments shorter than 0.0001 are skipped entirely.
                        if (!(profileCurve.GetLength() < 0.0001))
                        {
                            if (!profileCurve.IsLinear(1E-05))
                            {
                                // An inner curved segment that joins both neighbours tangentially
                                // is written as a fillet. The fillet is the corner where its start
                                // and end tangent lines meet, plus a radius in millimetres. For
                                // example, a quarter arc from (0,0,0) tangent to +Y, to
                                // (0,0.01,0.01) tangent to +Z, gives corner (0, 0.01, 0) and
                                // radius 10. A curved segment right after a fillet goes to the
                                // else branch and is written as a midpoint.
                                if (!flag && j > 0 && j + 1 < polyCurve.SegmentCount)
                                {
                                    flag = false;
                                    Curve curve = polyCurve.SegmentCurve(j - 1);
                                    if (curve.TangentAtEnd.IsParallelTo(profileCurve.TangentAtStart, angleTolerance) == 1)
                                    {
                                        curve = polyCurve.SegmentCurve(j + 1);
                                        if (curve.TangentAtStart.IsParallelTo(profileCurve.TangentAtEnd, angleTolerance) == 1)
                                        {
                                            var length = profileCurve.GetLength();
                                            var line = new Line(profileCurve.PointAtStart, profileCurve.TangentAtStart, length);
                                            var line2 = new Line(profileCurve.PointAtEnd, -profileCurve.TangentAtEnd, length);

                                            // The lines are intersected as infinite lines, with a
                                            // tolerance of 0.001.
                                            Rhino.Geometry.Intersect.Intersection.LineLine(line, line2, out var val, out var val2, 0.001, false);
                                            p = line.PointAt(val);
                                            var arc2 = new Arc(profileCurve.PointAtStart, profileCurve.PointAt(profileCurve.Domain.Mid), profileCurve.PointAtEnd);
                                            var num2 = arc2.Radius * 1000.0;
                                            text2 = Math.Round(1000.0 * p.Y, 2).ToString();
                                            text3 = Math.Round(1000.0 * p.Z, 2).ToString();
                                            text2 = text2.PadLeft(8);
                                            text3 = text3.PadLeft(8);
                                            text = text + "<PROFILE_POINT>    ID=" + num + "^     X=   0^     Y=" + text2 + "^     Z=" + text3 + "^      TYPE=0^";
                                            text = text + "<ARC_CENTER_RADIUS>CENTER_POINT=\"0 1\" RADIUS=" + num2.ToString() + "</ARC_CENTER_RADIUS>^";
                                            flag = true;
                                            num++;
                                        }
                                    }
                                }
                                else
                                {
                                    flag = false;
                                }
                                // Curved segments not written as fillets are written as their
                                // midpoint, followed by a looked-up resource text.
                                if (!flag)
                                {
                                    p = profileCurve.PointAt(profileCurve.Domain.Mid);
                                    text2 = Math.Round(1000.0 * p.Y, 2).ToString();
                                    text3 = Math.Round(1000.0 * p.Z, 2).ToString();
                                    text2 = text2.PadLeft(8);
                                    text3 = text3.PadLeft(8);
                                    text = text + "<PROFILE_POINT>    ID=" + num + "^     X=   0^     Y=" + text2 + "^     Z=" + text3 + "^      TYPE=0^";
                                    text += StringResources.LookupString(52311);
                                    num++;
                                }
                            }
                            else
                            {
                                flag = false;
                            }
                            // Each segment's end point is written except the last segment's, which
                            // for a closed loop is the start point already written.
                            if (j + 1 < polyCurve.SegmentCount)
                            {
                                p = profileCurve.PointAtEnd;
                                text2 = Math.Round(1000.0 * p.Y, 2).ToString();
                                text3 = Math.Round(1000.0 * p.Z, 2).ToString();
                                text2 = text2.PadLeft(8);
                                text3 = text3.PadLeft(8);
                                text = text + "<PROFILE_POINT>    ID=" + num + "^     X=   0^     Y=" + text2 + "^     Z=" + text3 + "^      TYPE=0^";
                                text += "</PROFILE_POINT>^";
                                num++;
                            }
                        }
                    }
                }
            }
            return text;
        }

        /// <summary>
        /// Builds a straight Rhino extrusion along line and adds it to the active document. It
        /// returns Guid.Empty when there is no shape, no curves or an invalid extrusion.
        /// </summary>
        internal Guid AddExtrusion(Line line, Point3d dvLateralCrossSectionRotation, double beta, Guid idPipeCurve, ObjectAttributes atts, Vector2d xy)
        {
            if (!this.sectionInitialized)
            {
                this.initSection(true);
            }
            if (this.baseProperties == null)
            {
                return Guid.Empty;
            }
            var curve = new LineCurve(line);
            var scaleToCAD = SolviFen.SolviFen.mScaleToCAD;
            var plane = CurveConverter.GetSectionPlane(curve.Domain.Min, dvLateralCrossSectionRotation, beta, curve);
            var list = this.GetProfileCurvesInPlane(xy);
            if (list == null)
            {
                return Guid.Empty;
            }
            var extrusion = new Extrusion();
            // Path endpoints are scaled to CAD units, and the section plane's Z axis sets the
            // extrusion's up direction.
            var from = line.From * scaleToCAD;
            var to = line.To * scaleToCAD;
            extrusion.SetPathAndUp(from, to, plane.ZAxis);
            // Profile curves come in the world YZ plane in SI units. They are remapped between
            // world YZ and world XY, which is the extrusion's own profile plane, and then scaled
            // to CAD units.
            var xform = Transform.Scale(Point3d.Origin, scaleToCAD) * Transform.ChangeBasis(Plane.WorldXY, Plane.WorldYZ);
            var curve2 = list[0];
            curve2.Transform(xform);
            // The first curve is the outer profile and the rest are holes. Cap decides whether the
            // ends are closed.
            extrusion.SetOuterProfile(curve2, this.Cap);
            for (var i = 1; i < list.Count; i++)
            {
                curve2 = list[i];
                curve2.Transform(xform);
                extrusion.AddInnerProfile(curve2);
            }
            if (!extrusion.IsValid)
            {
                return Guid.Empty;
            }
            // The old pipe curve is deleted only after a valid extrusion exists, so every failure
            // path above leaves it in place.
            if (idPipeCurve != Guid.Empty)
            {
                RhinoDoc.ActiveDoc.Objects.Delete(idPipeCurve, true);
            }
            if (atts != null)
            {
                return RhinoDoc.ActiveDoc.Objects.AddExtrusion(extrusion, atts);
            }
            return RhinoDoc.ActiveDoc.Objects.AddExtrusion(extrusion);
        }

        /// <summary>
        /// Sweeps the shape's generated cross-section, baseProperties.mGeom, along curve using the
        /// section's insertion point, Cap and Fillets. It returns null when no shape can be parsed.
        /// </summary>
        internal Brep CreateBrep(Curve curve, Point3d dvLateralCrossSectionRotation, double beta, double tolerance, Vector2d xy, bool scaleMesh)
        {
            if (!sectionInitialized)
            {
                initSection(true);
            }
            return baseProperties == null ? null : StructPropSec.CreateSweptBrep(baseProperties.mGeom, curve, dvLateralCrossSectionRotation, beta, tolerance, insertPoint, Cap, Fillets, xy, scaleMesh);
        }

        /// <summary>
        /// Places one cross-section on curve at parameter, as either its outer curve or its planar
        /// brep. The section plane is computed in CAD coordinates. Its origin is moved back with
        /// mXformFromCAD because mXformToCAD is applied after the plane mapping, which brings the
        /// origin back to its CAD position.
        /// </summary>
        internal static GeometryBase CreateGeometry(StructBaseProperties structBaseProperties, Curve curve, double parameter, Point3d dvLateralCrossSectionRotation, double beta, IfcCardinalPointReference cpr, bool generateCurve, bool gentFilets)
        {
            if (structBaseProperties == null)
            {
                return null;
            }
            Point3d point3d;
            var plane = CurveConverter.GetSectionPlane(parameter, dvLateralCrossSectionRotation, beta, curve);
            point3d = plane.Origin;
            point3d.Transform(SolviFen.SolviFen.mXformFromCAD);
            plane = new Plane(point3d, plane.XAxis, plane.YAxis);
            var xform = Transform.ChangeBasis(plane, Plane.WorldXY);
            if (generateCurve)
            {
                var curve2 = structBaseProperties.getOuterProfileCurveSI(cpr, gentFilets);
                if (curve2 == null)
                {
                    return null;
                }
                curve2.Transform(SolviFen.SolviFen.mXformToCAD * xform);
                return curve2;
            }
            else
            {
                var brep = structBaseProperties.GetBrepSect(cpr, gentFilets);
                if (brep == null)
                {
                    return null;
                }
                brep.Transform(SolviFen.SolviFen.mXformToCAD * xform);
                return brep;
            }
        }

        /// <summary>
        /// Maps a duplicate of the outer profile, with fillets and at the section's insertPoint,
        /// onto the section plane at the start of curve. The shape's own curve is left unchanged.
        /// </summary>
        internal Curve GetTransformedCurve(Curve curve, Point3d p, double beta)
        {
            if (!this.sectionInitialized)
            {
                this.initSection(true);
            }
            if (this.baseProperties == null)
            {
                return null;
            }
            var curve2 = this.baseProperties.getOuterProfileCurveSI(this.insertPoint, true);
            if (curve2 == null)
            {
                return null;
            }
            curve2 = curve2.DuplicateCurve();
            curve2.Transform(Transform.ChangeBasis(CurveConverter.GetSectionPlane(curve.Domain.Min, p, beta, curve), Plane.WorldXY));
            return curve2;
        }

        /// <summary>
        /// Picks a mesh or a swept brep for one member path. DEFAULT means the section's
        /// insertPoint.
        /// </summary>
        internal virtual GeometryBase GetGeometryForCurve(Curve curve, Point3d dvLateralCrossSectionRotation, double beta, double tolerance, bool generateCurve, IfcCardinalPointReference cpr)
        {
            if (!sectionInitialized)
            {
                initSection(true);
            }
            if (baseProperties == null)
            {
                return null;
            }
            // For a straight path with Mesh set, the mesh is stretched along X by the path length,
            // so a path of length 3 scales the X extent by 3. It is then mapped onto the section
            // plane at the path start. A null mesh falls back to the swept brep.
            if (curve.IsLinear(tolerance) && Mesh)
            {
                var mesh = baseProperties.getMesh((cpr == IfcCardinalPointReference.DEFAULT) ? insertPoint : cpr, Cap, Fillets);
                if (mesh != null)
                {
                    var num = curve.GetLength();
                    var xform = Transform.Scale(Plane.WorldXY, num, 1.0, 1.0);
                    mesh.Transform(Transform.ChangeBasis(CurveConverter.GetSectionPlane(curve.Domain.Min, dvLateralCrossSectionRotation, beta, curve), Plane.WorldXY) * xform);
                    return mesh;
                }
            }
            // generateCurve is passed as CreateSweptBrep's scaleMesh argument.
            return StructPropSec.CreateSweptBrep(baseProperties.mGeom, curve, dvLateralCrossSectionRotation, beta, tolerance, (cpr == IfcCardinalPointReference.DEFAULT) ? insertPoint : cpr, Cap, Fillets, default(Vector2d), generateCurve);
        }

        /// <summary>
        /// Sweeps every section curve along path and joins the results into one brep. It returns
        /// null when there is no section, no path, no first curve or any failed sweep.
        /// </summary>
        private static Brep CreateSweptBrep(GeomXsect section, Curve path, Point3d p, double beta, double tolerance, IfcCardinalPointReference cpr, bool bAddFlanges, bool bGeomFilets, Vector2d xy, bool scaleMesh)
        {
            if (section == null)
            {
                return null;
            }
            // A temporary element carries the rotation angle beta so its plane calculation gives
            // the section plane at the path start.
            var structElem = new StructElem();
            structElem.RotationAngleValue = beta;
            if (path == null)
            {
                return null;
            }
            var plane = structElem.GetPlaneAtParameter(path.Domain.Min, p, path);
            var list = section.GetSectCurves(cpr, bGeomFilets, xy, scaleMesh);
            if (list == null || list.Count < 1)
            {
                return null;
            }
            if (list[0] == null)
            {
                return null;
            }
            Brep brep = null;
            var xform = Transform.ChangeBasis(plane, Plane.WorldXY);
            var list2 = new List<Curve>();
            var list3 = new List<Curve>();
            var list4 = new List<Brep>();
            for (var i = 0; i < list.Count; i++)
            {
                var curve = list[i];
                curve.Transform(xform);
                brep = SolviFen.SolviFen.SweepProfile(path, curve, false, Vector3d.Unset, tolerance, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians);
                if (brep == null)
                {
                    return null;
                }
                list4.Add(brep);
                // With caps on, the first two joined naked-edge loops of each sweep go into two
                // separate lists, one list per end.
                if (bAddFlanges)
                {
                    var list5 = ZenviNia.Geometry.BasicOpenNurbs.GetNakedEdgeCurves(brep);
                    if (list5 != null)
                    {
                        var array2 = Curve.JoinCurves(list5, tolerance);
                        if (array2.Length >= 2)
                        {
                            list2.Add(array2[0]);
                            list3.Add(array2[1]);
                        }
                    }
                }
            }
            if (bAddFlanges)
            {
                // Each list becomes planar end faces in one call, so inner loops can become holes
                // in the outer face.
                var array3 = Brep.CreatePlanarBreps(list2, tolerance);
                if (array3 != null)
                {
                    if (array3.GetUpperBound(0) >= 0)
                    {
                        list4.AddRange(array3);
                    }
                    array3 = Brep.CreatePlanarBreps(list3, tolerance);
                    if (array3 != null && array3.GetUpperBound(0) >= 0)
                    {
                        list4.AddRange(array3);
                    }
                }
            }
            // Parts are joined with 2.1 times the tolerance and the first joined brep is kept. If
            // the join gives nothing, brep is still the last single sweep.
            var array4 = Brep.JoinBreps(list4, 2.1 * tolerance);
            if (array4 != null && array4.Length != 0)
            {
                brep = array4[0];
            }
            if (brep == null)
            {
                return null;
            }
            brep.Faces.SplitKinkyFaces();
            // An inward-facing solid is flipped so its normals point outward.
            if (brep.SolidOrientation == BrepSolidOrientation.Inward)
            {
                brep.Flip();
            }
            return brep;
        }

        /// <summary>
        /// Returns the stored layer index mInd3DLayer for new blocks. The doc argument is not read.
        /// </summary>
        public int get3DLayer(RhinoDoc doc)
        {
            return this.mInd3DLayer;
        }

        /// <summary>
        /// Maps each InsertPoint value to the IfcCardinalPointReference of the same name. Unmatched
        /// values become DEFAULT.
        /// </summary>
        public static IfcCardinalPointReference convert(InsertPoint ip)
        {
            switch (ip)
            {
                case InsertPoint.BOTLEFT:
                    return IfcCardinalPointReference.BOTLEFT;
                case InsertPoint.BOTMID:
                    return IfcCardinalPointReference.BOTMID;
                case InsertPoint.BOTRIGHT:
                    return IfcCardinalPointReference.BOTRIGHT;
                case InsertPoint.CENTROID:
                    return IfcCardinalPointReference.CENTROID;
                case InsertPoint.DEFAULT:
                    return IfcCardinalPointReference.DEFAULT;
                case InsertPoint.MID:
                    return IfcCardinalPointReference.MID;
                case InsertPoint.MIDLEFT:
                    return IfcCardinalPointReference.MIDLEFT;
                case InsertPoint.MIDRIGHT:
                    return IfcCardinalPointReference.MIDRIGHT;
                case InsertPoint.TOPLEFT:
                    return IfcCardinalPointReference.TOPLEFT;
                case InsertPoint.TOPMID:
                    return IfcCardinalPointReference.TOPMID;
                case InsertPoint.TOPRIGHT:
                    return IfcCardinalPointReference.TOPRIGHT;
                default:
                    return IfcCardinalPointReference.DEFAULT;
            }
        }

        /// <summary>
        /// Backing field for mIsExplicit. When true, initSection skips parsing.
        /// </summary>
        private bool mSectIsExplicit;

        internal bool capEnabled = true;

        /// <summary>
        /// The parsed shape. It is null until parsed or assigned, and it can be shared with copies
        /// made by the copy constructor.
        /// </summary>
        internal StructBaseProperties baseProperties;

        internal double cost;

        internal Section_Analysis sectionAnalysis;

        internal bool principal;

        /// <summary>
        /// Caption text that initSection parses when definitionValid is true. It starts empty, so a
        /// new section parses nothing until it is set.
        /// </summary>
        internal string definition = "";

        internal IfcCardinalPointReference insertPoint = IfcCardinalPointReference.MID;

        protected ACCEPT mPrincipal = ACCEPT.NO;

        internal TEKLABeam.TeklaType teklaType;

        /// <summary>
        /// True only after initSection(true). ClearSection, Def's setter, the two Try methods and
        /// initSection(false) reset it.
        /// </summary>
        internal bool sectionInitialized;

        private bool bTryMesh;

        private bool mbIncFillets;

        /// <summary>
        /// Block definition cached by GetInstanceDefinition.
        /// </summary>
        private InstanceDefinition bInstanceDef;

        /// <summary>
        /// When false, initSection will not parse definition. Methods that set baseProperties
        /// directly clear it to keep their shape.
        /// </summary>
        internal bool definitionValid = true;

        /// <summary>
        /// Set by LoadFromFile for sections read from a profile file.
        /// </summary>
        internal bool isFromFile;

        internal TEKLAPart.CastUnitTypeEnum castUnitType;

        /// <summary>
        /// Size caches for GetSecondaryDepth and GetDepth. They are trusted only when positive.
        /// </summary>
        private double mWidth;

        private double mDepth;

        /// <summary>
        /// Bundle of construction settings. It defaults to loid 1 and an empty colour.
        /// </summary>
        public class Parameters
        {
            public Parameters(int loid, TYPE type, Section_Analysis mod, bool principal, double cost, double tol, Color col, PlateType plateType, bool calculateJ)
            {
                this.loid = loid;
                this.cost = cost;
                this.sectionType = type;
                this.principal = principal;
                this.plateType = plateType;
                this.calculateJ = calculateJ;
                this.sectionAnalysis = mod;
                this.tolerance = tol;
                this.color = col;
            }

            public Parameters()
            {
            }

            internal int loid = 1;

            internal TYPE sectionType;

            internal Section_Analysis sectionAnalysis;

            internal double cost;

            internal double tolerance;

            internal bool principal;

            internal PlateType plateType;

            internal bool calculateJ;

            internal Color color = Color.Empty;
        }

        public enum PlateType : int
        {
            NO_PLATE = 0,

            FLAME_CUT = 1,

            AS_ROLLED = 2,
        };

        /// <summary>
        /// Analysis values for a section. Every value starts at 1.0.
        /// </summary>
        public class Section_Analysis : StructObj
        {
            internal bool isValid = true;
            internal double area = 1.0;
            internal double i1 = 1.0;
            internal double i2 = 1.0;
            internal double torsionalJ = 1.0;
            internal double shear1 = 1.0;
            internal double shear2 = 1.0;
            internal double mass = 1.0;
            internal double unusedValue = 1.0;
            internal double weight = 1.0;
            public Section_Analysis()
            {
            }

            public override string ToString()
            {
                // Writes six values, comma-separated, in the order area, i1, i2, torsionalJ,
                // shear1, shear2, each formatted with valleBex.ni.
                return this.area.ToString(valleBex.ni) + "," + this.i1.ToString(valleBex.ni) + "," + this.i2.ToString(valleBex.ni) + "," + this.torsionalJ.ToString(valleBex.ni) + "," + this.shear1.ToString(valleBex.ni) + "," + this.shear2.ToString(valleBex.ni);
            }

            /// <summary>
            /// Copies the six values that ToString writes.
            /// </summary>
            public Section_Analysis(Section_Analysis psm)
            {
                this.area = psm.area;
                this.i1 = psm.i1;
                this.i2 = psm.i2;
                this.torsionalJ = psm.torsionalJ;
                this.shear1 = psm.shear1;
                this.shear2 = psm.shear2;
            }

            /// <summary>
            /// Arguments come in a different order from ToString's output: area, shear1, shear2, J,
            /// i1, i2, then mass and weight.
            /// </summary>
            public Section_Analysis(double areaMod, double shear1Mod, double shear2Mod, double JMod, double I1Mod, double I2Mod, double massMod, double weightMod)
            {
                this.area = areaMod;
                this.shear1 = shear1Mod;
                this.shear2 = shear2Mod;
                this.torsionalJ = JMod;
                this.i1 = I1Mod;
                this.i2 = I2Mod;
                this.mass = massMod;
                this.weight = weightMod;
            }
        }

        public enum TYPE : int
        {
            NA = 0,

            WELDED = 1,

            ROLLED = 2,

            FORMED = 3,
        }

        /// <summary>
        /// One point read by LoadFromFile. index is its file ID, whose gaps split loops, and
        /// pointType selects a vertex (0) or an arc (20 or 40). LoadFromFile passes 0 for valueR
        /// and valueS.
        /// </summary>
        internal class SectionPoint
        {
            internal SectionPoint(int index, Point3d point, int pointType, double valueR, double valueS)
            {
                this.index = index;
                this.point = point;
                this.pointType = pointType;
                this.valueR = valueR;
                this.valueS = valueS;
            }

            internal Point3d point;

            internal double valueR;

            internal double valueS;

            internal int index;

            internal int pointType;
        }
    }
}
