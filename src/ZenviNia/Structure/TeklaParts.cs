/*
 * Indexes a Tekla model's objects into per-type dictionaries for lookup. Beams, polybeams, contour
 * plates and breps are keyed by their `TS_UNIQUE_ID` user property string. Assemblies and control
 * objects are keyed by their model GUID. The model constructor runs one enumeration pass per
 * object type. In each pass, an exception on a single object is swallowed and only that object is
 * skipped. The parameterless constructor leaves every dictionary empty.
 */
using System;
using System.Windows.Forms;

using System.Collections.Generic;
using Tekla.Structures.Model;

namespace ZenviNia.Structure
{
    public class TeklaParts
    {
        /// <summary>
        /// Part dictionaries contain only objects whose `TS_UNIQUE_ID` user property could be read;
        /// objects without it are absent.
        /// </summary>
        internal Dictionary<string, Beam> Beams = new Dictionary<string, Beam>();
        internal Dictionary<string, PolyBeam> PolyBeams = new Dictionary<string, PolyBeam>();
        internal Dictionary<string, ContourPlate> ContourPlates= new Dictionary<string, ContourPlate>();
        internal Dictionary<string, Brep> Breps = new Dictionary<string, Brep>();
        /// <summary>
        /// Control objects and assemblies are keyed by `Identifier.GUID` rather than a user
        /// property.
        /// </summary>
        internal Dictionary<Guid, ControlPoint> ControlPoints = new Dictionary<Guid, ControlPoint>();
        internal Dictionary<Guid, ControlCircle> ControlCircles = new Dictionary<Guid, ControlCircle>();
        internal Dictionary<Guid, ControlLine> ControlLines = new Dictionary<Guid, ControlLine>();
        internal Dictionary<Guid, ControlPlane> ControlPlanes = new Dictionary<Guid, ControlPlane>();
        internal Dictionary<Guid, Assembly> Assemblies = new Dictionary<Guid, Assembly>();
        internal TeklaParts() { }
        internal TeklaParts(Model model)
        {
            // `value` is shared by all part passes and overwritten by each successful
            // `GetUserProperty`; it is added only when that call returns true, so a leftover value
            // is never stored under another object.
            ModelObjectEnumerator moe = model.GetModelObjectSelector().GetAllObjectsWithType(ModelObject.ModelObjectEnum.BEAM);
            string value = "";
            while (moe.MoveNext())
            {
                try
                {
                    // If the enumerator yields something that is not a `Beam`, `as` gives null and
                    // the next call throws, which the catch turns into a skip.
                    Beam beam = moe.Current as Beam;
                    // `Dictionary.Add` throws on a repeated key, so the first object with a given
                    // ID wins. For example, two beams both tagged "A1": the first is stored, and
                    // the second raises `ArgumentException` and is dropped.
                    if (beam.GetUserProperty("TS_UNIQUE_ID", ref value))
                        Beams.Add(value, beam);
                }catch(Exception ){}
            }
            moe = model.GetModelObjectSelector().GetAllObjectsWithType(ModelObject.ModelObjectEnum.POLYBEAM);
            while (moe.MoveNext())
            {
                try
                {
                    PolyBeam pb = moe.Current as PolyBeam;
                    if (pb.GetUserProperty("TS_UNIQUE_ID", ref value))
                        PolyBeams.Add(value, pb);
                }catch(Exception ){}
            }
            moe = model.GetModelObjectSelector().GetAllObjectsWithType(ModelObject.ModelObjectEnum.CONTOURPLATE);
            while (moe.MoveNext())
            {
                try
                {
                    ContourPlate cp = moe.Current as ContourPlate;
                    if (cp.GetUserProperty("TS_UNIQUE_ID", ref value))
                        ContourPlates.Add(value, cp);
                }catch(Exception ){}
            }
            moe = model.GetModelObjectSelector().GetAllObjectsWithType(ModelObject.ModelObjectEnum.BREP);
            while (moe.MoveNext())
            {
                try
                {
                    Brep brep = moe.Current as Brep;
                    if (brep.GetUserProperty("TS_UNIQUE_ID", ref value))
                        Breps.Add(value, brep);
                }catch(Exception ){}
            }
            // Assemblies are added without the empty-GUID check used for control objects below, so
            // one assembly with `Guid.Empty` can be stored.
            moe = model.GetModelObjectSelector().GetAllObjectsWithType(ModelObject.ModelObjectEnum.ASSEMBLY);
            while (moe.MoveNext())
            {
                try
                {
                    Assembly a = moe.Current as Assembly;
                    Assemblies.Add(a.Identifier.GUID, a);
                }catch(Exception ){}
            }

            moe = model.GetModelObjectSelector().GetAllObjectsWithType(ModelObject.ModelObjectEnum.CONTROL_POINT);
            while (moe.MoveNext())
            {
                try
                {
                    ControlPoint p = moe.Current as ControlPoint;
                    // Control objects whose GUID is empty are left out, so `Guid.Empty` never
                    // appears as a key in the four control dictionaries.
                    if(p.Identifier.GUID!=Guid.Empty)
                        ControlPoints.Add(p.Identifier.GUID, p);
                }catch(Exception ){}
            }
            moe = model.GetModelObjectSelector().GetAllObjectsWithType(ModelObject.ModelObjectEnum.CONTROL_CIRCLE);
            while (moe.MoveNext())
            {
                try
                {
                    ControlCircle p = moe.Current as ControlCircle;
                    if(p.Identifier.GUID!=Guid.Empty)
                        ControlCircles.Add(p.Identifier.GUID, p);
                }catch(Exception ){}
            }
            moe = model.GetModelObjectSelector().GetAllObjectsWithType(ModelObject.ModelObjectEnum.CONTROL_LINE);
            while (moe.MoveNext())
            {
                try
                {
                    ControlLine p = moe.Current as ControlLine;
                    if(p.Identifier.GUID!=Guid.Empty)
                        ControlLines.Add(p.Identifier.GUID, p);
                }catch(Exception ){}
            }
            moe = model.GetModelObjectSelector().GetAllObjectsWithType(ModelObject.ModelObjectEnum.CONTROL_PLANE);
            while (moe.MoveNext())
            {
                try
                {
                    ControlPlane p = moe.Current as ControlPlane;
                    if(p.Identifier.GUID!=Guid.Empty)
                        ControlPlanes.Add(p.Identifier.GUID, p);
                }catch(Exception ){}
            }
        }
    }
}
