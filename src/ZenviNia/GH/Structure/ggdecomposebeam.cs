/*
 * Takes a beam goo and returns its profile text, curve, cardinal point, orientation, name, child
 * parts, cut planes, fitting planes and one text per bolt group. Only values that cast to
 * TEKLABeam are taken apart; anything else raises an error. Plane origins are scaled by
 * mScaleToCAD for output while their axes are kept.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using ZenviNia.SolviFen;
using ZenviNia.Structure;
using ZenviNia.Structure.TEKLA;

using Grasshopper.Kernel;

using Rhino.Geometry;

namespace ZenviNia.GH.Structure
{
    public class ggDecomposeBeam : ggGuidComp
    {

        public ggDecomposeBeam() : base(ModelStore.Prefix + StringResources.LookupString(2367), StringResources.LookupString(2349), StringResources.LookupString(2733), ModelStore.Category, ModelStore.SubCategory) { }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter(StringResources.LookupString(2626), StringResources.LookupString(2670), StringResources.LookupString(2658), GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter(StringResources.LookupString(1074), StringResources.LookupString(86), StringResources.LookupString(506), GH_ParamAccess.item);
            pManager.AddCurveParameter(StringResources.LookupString(486), StringResources.LookupString(889), StringResources.LookupString(486), GH_ParamAccess.item);
            pManager.AddTextParameter(StringResources.LookupString(31966), StringResources.LookupString(86), StringResources.LookupString(31966), GH_ParamAccess.item);
            pManager.AddVectorParameter(StringResources.LookupString(31998), StringResources.LookupString(31970), StringResources.LookupString(31974), GH_ParamAccess.item);
            pManager.AddTextParameter(StringResources.LookupString(30842), StringResources.LookupString(30845), StringResources.LookupString(30842), GH_ParamAccess.item);
            pManager.AddGeometryParameter(StringResources.LookupString(30833), StringResources.LookupString(30733), StringResources.LookupString(30833), GH_ParamAccess.list);
            pManager.AddPlaneParameter(StringResources.LookupString(31214), StringResources.LookupString(889), StringResources.LookupString(31214), GH_ParamAccess.list);
            pManager.AddPlaneParameter(StringResources.LookupString(31164), StringResources.LookupString(31582), StringResources.LookupString(31164), GH_ParamAccess.list);
            pManager.AddTextParameter(StringResources.LookupString(31580), StringResources.LookupString(31560), StringResources.LookupString(31566), GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            TeklaBeamGoo ghp = null;
            // With no input nothing is output and no message is raised.
            if (DA.GetData<TeklaBeamGoo>(0, ref ghp))
            {
                // CurveBeam values are assignable to TEKLABeam, so curved beams are taken apart
                // here as well.
                TEKLABeam beam = ghp.Value as TEKLABeam;
                if (beam == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, GGT.mnopartrec);
                    return;
                }
                DA.SetData(0, beam.ProfileString);
                // The curve is output as stored, with no mScaleToCAD scaling, unlike the plane
                // outputs below.
                DA.SetData(1, beam.Curve);
                DA.SetData(2, beam.CardinalPoint);
                Plane yAxes = beam.OrientationPlane();
                // Output 3 is the Z axis of the beam's orientation plane.
                DA.SetData(3, yAxes.ZAxis);
                DA.SetData(4, beam.Name);
                List<GH_Part> connecting = beam.ChildParts.ConvertAll(x => new GH_Part(x));
                DA.SetDataList(5, connecting);
                // Each origin is multiplied by mScaleToCAD while the axes are copied, e.g. with a
                // scale of 1000 an origin at (1, 2, 0) becomes (1000, 2000, 0).
                List<Plane> planes = beam.CutPlanes.ConvertAll(x => new Plane(x.Origin * SolviFen.SolviFen.mScaleToCAD, x.XAxis, x.YAxis));
                DA.SetDataList(6, planes);
                List<Plane> contours = beam.FittingPlanes.ConvertAll(x => new Plane(x.Origin * SolviFen.SolviFen.mScaleToCAD, x.XAxis, x.YAxis));
                DA.SetDataList(7, contours);
                List<string> interfaces = new List<string>();
                // Each bolt group is output as its ToString text, one entry per group in the
                // beam's order.
                foreach (TEKLABoltGroup bg in beam.BoltGroups)
                {
                    interfaces.Add(bg.ToString());
                }
                DA.SetDataList(8, interfaces);
            }
        }

        /// <summary>
        /// Grasshopper stores this fixed GUID in saved definitions, so it must stay the same for
        /// existing files to load the component.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("{90EDA4AE-49B9-4458-840B-5AACE6887E90}"); } }

        protected override System.Drawing.Bitmap Icon { get { return ZenviNia.Properties.Resources.BitmapResource11; } }
    }
}
