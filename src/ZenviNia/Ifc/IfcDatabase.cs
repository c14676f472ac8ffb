using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Newtonsoft.Json.Linq;
using Rhino.Geometry;
using ZenviNia.STEP;
using ZenviNia.Structure;
using ZenviNia.Structure.Props;

namespace ZenviNia.Ifc
{
    /// <summary>
    /// One IFC model in memory. Every entity made with this database is numbered from 1 upward
    /// (its StepId) and held here until it is disposed. Lengths are in the units of the model's
    /// unit assignment; ScaleSI converts them to metres.
    /// </summary>
    public class DatabaseIfc
    {
        private readonly SortedDictionary<int, BaseClassIfc> mEntities = new SortedDictionary<int, BaseClassIfc>();
        private int mNextStepId = 1;

        public ReleaseVersion Release { get; set; }
        public ModelView ModelView { get; set; }
        public double Tolerance { get; set; } = 0.0001;
        public double ScaleSI { get; set; } = 1.0;
        /// <summary>
        /// The project (or project library) of this model, set when it is created.
        /// </summary>
        public IfcContext Context { get; internal set; }
        public DatabaseFactory Factory { get; }
        /// <summary>
        /// Sections and plate layers of the structure model being exported; beams and plates look
        /// their property ids up here.
        /// </summary>
        internal BindListStructProp<StructPropSec> mSections = new BindListStructProp<StructPropSec>();
        internal StructureArrayAdvanced<Struct2DProp> mMaterialLayers;
        /// <summary>
        /// When set, sections read from the file are kept as generic (arbitrary) profiles.
        /// </summary>
        internal bool mGenericProfiles = false;
        /// <summary>
        /// The release follows the view: Ifc4NotAssigned, Ifc4Reference and COORDINATIONVIEW_V2 are
        /// IFC4, the others IFC2x3. Contexts, placements and directions that every file needs are made on first use
        /// whether or not generate is set.
        /// </summary>
        public DatabaseIfc(bool generate, ModelView view)
        {
            ModelView = view;
            Release = view == ModelView.Ifc4NotAssigned || view == ModelView.Ifc4Reference || view == ModelView.COORDINATIONVIEW_V2 ? ReleaseVersion.IFC4 : ReleaseVersion.IFC2x3;
            Factory = new DatabaseFactory(this);
        }
        /// <summary>
        /// Reads a STEP file: the release from its schema, then every record of a known entity
        /// (others are skipped), each made with its parameterless constructor and then given its
        /// attributes once all exist, so links may point forward. The context is the project (or
        /// project library) found; ScaleSI follows its length unit.
        /// </summary>
        public DatabaseIfc(string path)
        {
            Factory = new DatabaseFactory(this);
            string text = File.ReadAllText(path);
            Match schema = Regex.Match(text, @"FILE_SCHEMA\s*\(\s*\(\s*'([^']*)'", RegexOptions.IgnoreCase);
            string name = schema.Success ? schema.Groups[1].Value.ToUpperInvariant() : "";
            Release = name.StartsWith("IFC2X3") ? ReleaseVersion.IFC2x3 : name.StartsWith("IFC4X3") ? ReleaseVersion.IFC4X3 : ReleaseVersion.IFC4;
            ModelView = Release == ReleaseVersion.IFC2x3 ? ModelView.Ifc2x3NotAssigned : ModelView.Ifc4NotAssigned;
            Dictionary<string, Type> types = typeof(BaseClassIfc).Assembly.GetTypes().Where(t => !t.IsAbstract && t.IsSubclassOf(typeof(BaseClassIfc)) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null).ToDictionary(t => t.Name.ToUpperInvariant());
            ConcurrentDictionary<int, BaseClassIfc> dictionary = new ConcurrentDictionary<int, BaseClassIfc>();
            List<Tuple<BaseClassIfc, string>> records = new List<Tuple<BaseClassIfc, string>>();
            int data = text.IndexOf("DATA;", StringComparison.Ordinal);
            foreach (string record in ParserSTEP.SplitRecords(text, data < 0 ? text.Length : data + 5))
            {
                Match m = Regex.Match(record, @"^#(\d+)\s*=\s*([A-Za-z0-9_]+)\s*\((.*)\)$", RegexOptions.Singleline);
                if (!m.Success || !types.TryGetValue(m.Groups[2].Value.ToUpperInvariant(), out Type type))
                    continue;
                BaseClassIfc entity = (BaseClassIfc)Activator.CreateInstance(type, true);
                entity.mDatabase = this;
                entity.mStepId = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                mEntities[entity.mStepId] = dictionary[entity.mStepId] = entity;
                records.Add(Tuple.Create(entity, m.Groups[3].Value));
            }
            mNextStepId = mEntities.Count == 0 ? 1 : mEntities.Keys.Max() + 1;
            foreach (Tuple<BaseClassIfc, string> record in records)
            {
                int pos = 0;
                try { record.Item1.ParseSTEP(record.Item2, ref pos, Release, record.Item2.Length, dictionary); }
                catch (Exception) { }
            }
            Context = Entities.OfType<IfcContext>().FirstOrDefault();
            IfcNamedUnit length = Context?.UnitsInContext?.Units.OfType<IfcNamedUnit>().FirstOrDefault(u => u.UnitType == IfcUnitEnum.LENGTHUNIT);
            if (length != null)
                ScaleSI = length.SIFactor();
        }

        internal IEnumerable<BaseClassIfc> Entities { get { return mEntities.Values; } }
        internal void appendObject(BaseClassIfc entity)
        {
            entity.mStepId = mNextStepId++;
            mEntities[entity.mStepId] = entity;
        }
        internal void removeObject(BaseClassIfc entity)
        {
            mEntities.Remove(entity.mStepId);
        }

        /// <summary>
        /// Writes the database as a STEP file (ISO 10303-21): the header naming the release's schema,
        /// then one record per entity in StepId order.
        /// </summary>
        public void WriteFile(string path)
        {
            using (StreamWriter writer = new StreamWriter(path, false, new UTF8Encoding(false)))
            {
                writer.WriteLine("ISO-10303-21;");
                writer.WriteLine("HEADER;");
                writer.WriteLine("FILE_DESCRIPTION(('ViewDefinition [" + (ModelView == ModelView.COORDINATIONVIEW_V2 ? "CoordinationView_V2.0" : ModelView.ToString()) + "]'),'2;1');");
                writer.WriteLine("FILE_NAME(" + ParserSTEP.StringToString(Path.GetFileName(path)) + ",'" + DateTime.Now.ToString("s", CultureInfo.InvariantCulture) + "',(''),(''),'','" + AppInfo.Name + " " + AppInfo.Version + "','');");
                writer.WriteLine("FILE_SCHEMA(('" + (Release == ReleaseVersion.IFC2x3 ? "IFC2X3" : Release == ReleaseVersion.IFC4X3 ? "IFC4X3" : "IFC4") + "'));");
                writer.WriteLine("ENDSEC;");
                writer.WriteLine();
                writer.WriteLine("DATA;");
                foreach (BaseClassIfc entity in mEntities.Values)
                    writer.WriteLine(entity.StringSTEP(Release));
                writer.WriteLine("ENDSEC;");
                writer.WriteLine();
                writer.WriteLine("END-ISO-10303-21;");
            }
        }
        /// <summary>
        /// Reading IFC JSON is not implemented yet.
        /// </summary>
        internal T ParseJsonObject<T>(JObject obj) where T : BaseClassIfc
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Reading IFC XML is not implemented yet.
        /// </summary>
        internal T ParseXml<T>(XmlElement node) where T : BaseClassIfc
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Shared entities of one database, made on first use, and copies of entities from other
    /// databases.
    /// </summary>
    public class DatabaseFactory
    {
        private readonly DatabaseIfc mDatabase;
        private IfcDirection mZAxis;
        private IfcAxis2Placement3D mXYPlanePlacement;
        private IfcGeometricRepresentationContext mContext;
        private readonly Dictionary<IfcGeometricRepresentationSubContext.SubContextIdentifier, IfcGeometricRepresentationSubContext> mSubContexts = new Dictionary<IfcGeometricRepresentationSubContext.SubContextIdentifier, IfcGeometricRepresentationSubContext>();
        private readonly Dictionary<BaseClassIfc, BaseClassIfc> mDuplicates = new Dictionary<BaseClassIfc, BaseClassIfc>();

        internal DatabaseFactory(DatabaseIfc db) { mDatabase = db; }

        public IfcDirection ZAxis { get { return mZAxis ?? (mZAxis = new IfcDirection(mDatabase, Vector3d.ZAxis)); } }
        /// <summary>
        /// The world XY plane at the origin.
        /// </summary>
        public IfcAxis2Placement3D XYPlanePlacement { get { return mXYPlanePlacement ?? (mXYPlanePlacement = new IfcAxis2Placement3D(mDatabase, Plane.WorldXY)); } }
        /// <summary>
        /// One sub context per identifier under the 3D model context.
        /// </summary>
        public IfcGeometricRepresentationSubContext SubContext(IfcGeometricRepresentationSubContext.SubContextIdentifier identifier)
        {
            if (mContext == null)
                mContext = new IfcGeometricRepresentationContext(mDatabase, 3, mDatabase.Tolerance);
            if (!mSubContexts.TryGetValue(identifier, out IfcGeometricRepresentationSubContext subContext))
                mSubContexts[identifier] = subContext = new IfcGeometricRepresentationSubContext(mContext, identifier);
            return subContext;
        }

        public BaseClassIfc Duplicate(BaseClassIfc entity) { return Duplicate(entity, new DuplicateOptions()); }
        /// <summary>
        /// An entity of this database is returned as it is; one of another database is copied once
        /// through its copy constructor (DatabaseIfc, own type, DuplicateOptions) and the copy is
        /// reused afterwards. Types without that constructor cannot be copied yet.
        /// </summary>
        public BaseClassIfc Duplicate(BaseClassIfc entity, DuplicateOptions options)
        {
            if (entity == null || entity.mDatabase == mDatabase)
                return entity;
            if (mDuplicates.TryGetValue(entity, out BaseClassIfc copy))
                return copy;
            ConstructorInfo ctor = entity.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(DatabaseIfc), entity.GetType(), typeof(DuplicateOptions) }, null);
            if (ctor == null)
                throw new NotImplementedException();
            copy = (BaseClassIfc)ctor.Invoke(new object[] { mDatabase, entity, options });
            mDuplicates[entity] = copy;
            return copy;
        }
    }

    public static class UtilityIFC
    {
        /// <summary>
        /// Asks for an IFC file to open; empty when the dialog is cancelled.
        /// </summary>
        public static string SeekOpenPath()
        {
            using (System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog() { Filter = "IFC (*.ifc)|*.ifc|All files (*.*)|*.*" })
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.FileName : "";
        }
    }

    public class DuplicateOptions { }
    public class SetJsonOptions { }

    /// <summary>
    /// An unordered collection of entities (IFC SET).
    /// </summary>
    [Serializable]
    public class SET<T> : List<T>
    {
        public SET() { }
        public SET(IEnumerable<T> items) : base(items) { }
    }

    /// <summary>
    /// Base of every entity: its number and database, disposal, comparison and the hooks for
    /// STEP, JSON and XML.
    /// </summary>
    [Serializable]
    public abstract class BaseClassIfc
    {
        internal int mStepId = 0;
        internal DatabaseIfc mDatabase = null;

        public int StepId { get { return mStepId; } }
        public DatabaseIfc Database { get { return mDatabase; } }
        public virtual string StepClassName { get { return GetType().Name; } }

        /// <summary>
        /// An entity made without a database has StepId 0.
        /// </summary>
        protected BaseClassIfc() { }
        protected BaseClassIfc(DatabaseIfc db)
        {
            mDatabase = db;
            if (db != null)
                db.appendObject(this);
        }
        protected BaseClassIfc(DatabaseIfc db, BaseClassIfc e) : this(db) { }

        public override string ToString() { return "#" + mStepId + "= " + StepClassName.ToUpper(); }

        /// <summary>
        /// Removes the entity from its database; children says whether the entities it owns go
        /// too.
        /// </summary>
        public bool Dispose(bool children) { return DisposeWorker(children); }
        protected virtual bool DisposeWorker(bool children)
        {
            if (mDatabase != null)
                mDatabase.removeObject(this);
            return true;
        }
        /// <summary>
        /// Same type; derived classes compare their values within tolerance.
        /// </summary>
        internal virtual bool IsEquivalent(BaseClassIfc item, double tolerance) { return item != null && item.GetType() == GetType(); }
        public virtual void roundDimensions(int digits) { }

        /// <summary>
        /// The entity itself if it is a T, then the Ts it holds (representations, items, property
        /// sets).
        /// </summary>
        public virtual List<T> Extract<T>() where T : BaseClassIfc
        {
            List<T> result = new List<T>();
            if (this is T t)
                result.Add(t);
            return result;
        }
        /// <summary>
        /// The first T of the database that holds this entity (see Extract), or null.
        /// </summary>
        public T GetParent<T>() where T : BaseClassIfc
        {
            if (mDatabase == null)
                return null;
            return mDatabase.Entities.OfType<T>().FirstOrDefault(x => x != this && x.Extract<BaseClassIfc>().Contains(this));
        }

        /// <summary>
        /// The release check of a predefined type; every value is kept as it is.
        /// </summary>
        protected T validPredefinedType<T>(T value, ReleaseVersion release) where T : struct { return value; }
        protected string formatDouble(double value) { return ParserSTEP.DoubleOptionalToString(value); }

        /// <summary>
        /// The attributes of the STEP record after the entity name; each class appends its own
        /// fields to its base's.
        /// </summary>
        protected virtual string BuildStringSTEP(ReleaseVersion release) { return ""; }
        /// <summary>
        /// The STEP record: "#id=NAME(attributes);", the attributes without their leading comma.
        /// </summary>
        internal string StringSTEP(ReleaseVersion release)
        {
            string fields = BuildStringSTEP(release);
            return "#" + mStepId + "=" + StepClassName.ToUpper() + "(" + (fields.StartsWith(",") ? fields.Substring(1) : fields) + ");";
        }
        /// <summary>
        /// Reads the STEP record's attributes from pos; the base reads them through parseFields.
        /// </summary>
        internal virtual void ParseSTEP(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary) { parseFields(str, ref pos, release, len, dictionary); }
        internal virtual void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary) { }
        /// <summary>
        /// The entity a link field names, or null when it is unset or not a T (an entity of a type
        /// that wasn't read).
        /// </summary>
        internal static T extractObject<T>(string str, ref int pos, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary) where T : BaseClassIfc
        {
            return dictionary.TryGetValue(ParserSTEP.StripLink(str, ref pos, len), out BaseClassIfc entity) ? entity as T : null;
        }
        /// <summary>
        /// The Ts a list of links names, skipping any that weren't read.
        /// </summary>
        internal static List<T> extractObjects<T>(string str, ref int pos, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary) where T : BaseClassIfc
        {
            List<T> result = new List<T>();
            foreach (int id in ParserSTEP.StripListLink(str, ref pos, len))
                if (dictionary.TryGetValue(id, out BaseClassIfc entity) && entity is T t)
                    result.Add(t);
            return result;
        }

        internal virtual void ReadJsonFields(JObject obj) { }
        protected virtual void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options) { }
        internal JObject getJson(BaseClassIfc host, SetJsonOptions options)
        {
            JObject obj = new JObject();
            setJSON(obj, host, options);
            return obj;
        }
        internal static double extractDouble(JToken token) { return token == null || token.Type == JTokenType.Null ? double.NaN : token.Value<double>(); }
        internal virtual void ReadXmlFields(XmlElement node) { }
        internal virtual void WriteXmlFields(XmlElement node, BaseClassIfc host, Dictionary<string, XmlElement> processed) { }
        internal XmlElement GetXml(XmlDocument doc, string name, BaseClassIfc host, Dictionary<string, XmlElement> processed)
        {
            XmlElement element = doc.CreateElement(name);
            WriteXmlFields(element, host, processed);
            return element;
        }
    }

    public static class ParserIfc
    {
        /// <summary>
        /// The number held by a measure, integer or numeric text; false for anything else.
        /// </summary>
        public static bool getValue(IfcValue value, out double result)
        {
            result = double.NaN;
            if (value is IfcMeasureValue measure)
                result = measure.Measure;
            else if (value is IfcInteger integer)
                result = integer.Magnitude;
            else if (value == null || !double.TryParse(value.ValueString, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                return false;
            return !double.IsNaN(result);
        }
    }

    /// <summary>
    /// Tolerances for turning Rhino geometry into IFC; a nominated profile is used for an
    /// extrusion when it fits.
    /// </summary>
    public class GeometryOptions
    {
        public double Tolerance { get; set; } = 0.0001;
        public double DeviationTolerance { get; set; } = 0.0001;
        public IfcProfileDef NominatedProfile { get; set; }
    }
    /// <summary>
    /// Tolerances for making Rhino geometry from IFC entities.
    /// </summary>
    public class GeometryGenerateOptions
    {
        public double Tolerance { get; set; } = 0.0001;
        public double DeviationTolerance { get; set; } = 0.0001;
    }
}
