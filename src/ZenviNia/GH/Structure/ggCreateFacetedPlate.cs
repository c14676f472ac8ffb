/*
 * Turns each face of an input mesh into a closed contour plate with the given plate properties and
 * depth position, adds it to the shared model store, and then joins neighbouring plates with
 * welds. The mesh is copied and scaled before use, so the input mesh is left as it was. Plates are
 * created in face order, which lets the weld pass find the plate for a face by its index. The ID
 * of every added plate goes into mExistData, so ClearData can remove those plates from the store
 * before the next solve.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using ZenviNia.Structure;
using ZenviNia.Structure.TEKLA;
using System.Drawing;
using Mesh = Rhino.Geometry.Mesh;
using Line = Rhino.Geometry.Line;
using Plane = Rhino.Geometry.Plane;
using Circle = Rhino.Geometry.Circle;
using ZenviNia.SolviFen;
using Tekla.Structures.Model;

namespace ZenviNia.GH.Structure
{
    public class ggCreateFacetedPlate : ggGuidComp
    {
        public ggCreateFacetedPlate() : base(ModelStore.Prefix + "CreateFacetedPlate", "CreateFacetedPlate", "Creates a faceted plate in Tekla given a mesh,material and thickness", ModelStore.Category, ModelStore.SubCategory)
        { 
        }
        public override GH_Exposure Exposure { get { return GH_Exposure.quarternary; } }

        /// <summary>
        /// Removes the tracked plates from the model's plate store and empties the list before the
        /// base reset.
        /// </summary>
        public override void ClearData()
        {
            for (int i = 0; i < mExistData.Count; i++)
                ModelStore.Model.Data.Nodes.RemoveByID(mExistData[i], false);
            mExistData.Clear();
            base.ClearData();
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Material", "Mat", "Material Identifier Type", GH_ParamAccess.item);
            pManager.AddMeshParameter("Mesh", "Mesh", "Mesh to convert to plates", GH_ParamAccess.item);
            string[] mDepthNames = Enum.GetNames(typeof(DepthEnum));
            // The depth input defaults to 0 and lists the DepthEnum names by index.
            pManager.AddIntegerParameter("Depth Position", "Depth Pt", "Depht position (0=" + valroLixBasic.JoinIndexedItems(mDepthNames), GH_ParamAccess.item, 0);
            valroLixBasic.AddIndexedNamedValues((Grasshopper.Kernel.Parameters.Param_Integer)pManager[2], mDepthNames);
            pManager.AddGenericParameter("Weld", "Weld", "Weld Identifier Type", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GeometryParam("Plates"
                , "Plates", "Resultant Plates with material and profile properties", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Struct2dProp mProf = new GH_Struct2dProp();
            Mesh mMesh = null!, mMeshIn = null!;
            // Nothing is output unless both the plate properties and the mesh arrive.
            if (DA.GetData(0, ref mProf) && DA.GetData(1, ref mMeshIn))
            {
                // Scaling a duplicate keeps the mesh held by the upstream parameter unchanged.
                mMesh = mMeshIn.DuplicateMesh();
                mMesh.Scale(SolviFen.SolviFen.mScaleFromCAD);
                DepthEnum mDepth = DepthEnum.MIDDLE;
                int mVal = 0;
                // When no depth value arrives, mDepth stays MIDDLE.
                if(DA.GetData(2, ref mVal))
                    try { mDepth = (DepthEnum)mVal; }
                    catch (Exception) { }
                GH_WeldProperties gw = null!;
                // Without a weld input no plates are built at all, not just no welds.
                if (DA.GetData(3, ref gw))
                {
                    double absoluteTolerance = 0.0001;
                    double angleTolerance = Math.PI / 180.0;
                    if (RhinoDoc.ActiveDoc != null)
                    {
                        absoluteTolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                        angleTolerance = RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;
                    }
                    List<ContourPlatePart> plates = [];
                    // create plates
                    foreach(MeshFace mFace in mMesh.Faces)
                    {
                        // The outline takes the face's vertices in order: three for a triangle,
                        // plus a fourth for a quad.
                        Polyline pLine = new()
                        {
                            mMesh.Vertices[mFace.A],
                            mMesh.Vertices[mFace.B],
                            mMesh.Vertices[mFace.C]
                        };
                        if(mFace.IsQuad)
                            pLine.Add(mMesh.Vertices[mFace.D]);
                        // Repeating the first point closes the outline, so a triangle gives 4
                        // points and a quad gives 5.
                        pLine.Add(pLine[0]);
                        ContourPlatePart pl = new ContourPlatePart(getGuid(), "", (ZenviNia.Structure.Props.Struct2DProp)mProf.Value, new PolylineCurve(pLine), mDepth, null);
                        plates.Add(pl);
                        // Each plate is kept in the local list for welding and output, added to
                        // the store, and tracked for removal in ClearData.
                        ModelStore.Model.Data.Nodes.Add(pl);
                        mExistData.Add(pl.ID);
                    }
                    // create welds
                    for (int i = 0; i < mMesh.TopologyEdges.Count; i++)
                    {
                        // These are the faces that touch this edge; a boundary edge has only one,
                        // so it gets no weld.
                        var v = mMesh.TopologyEdges.GetConnectedFaces(i);
                        if (v.Length > 1)
                        {
                            // Face indices index straight into plates because one plate was added
                            // per face, in the same order; an edge shared by faces 3 and 7 welds
                            // plates[3] to plates[7]. Only the first two faces of an edge are
                            // used.
                            ContourPlatePart p1 = plates[v[0]];
                            ContourPlatePart p2 = plates[v[1]];
                            new TEKLAWeld(p1, p2, gw.Value);
                        }
                    }
                    // There is one output item per mesh face, in face order.
                    DA.SetDataList(0, plates.ConvertAll(x => new TeklaBrepGoo(x)));
                }
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("{b1c2b3c6-b47d-4a92-892c-b72076e95cb9}"); }
        }
        protected override Bitmap Icon
        {
            get { return Properties.Resources.BitmapResource07; }
        }
    }
}
