/*
 * Base for Tekla-backed objects that carry an optional phase number and a list of user properties.
 * ApplyPhaseAndProperties pushes both onto a Tekla ModelObject. It calls Modify only if it tried
 * to apply something; otherwise it returns true.
 */
using System.Collections.Generic;
using Rhino.Geometry;
using System.Windows.Forms;
using Rhino.Display;
using Grasshopper.Kernel;
using GH_IO;
using Grasshopper.Kernel.Special;
using Grasshopper.GUI;
using System.Dynamic;
using System.CodeDom;
using Rhino.UI;
using System.Security.Cryptography;
using System.Security.Policy;
using System.ServiceModel.Dispatcher;
using Newtonsoft.Json;
using System.CodeDom.Compiler;
using Tekla.Structures.Model;
using PolyCurve = Tekla.Structures.Geometry3d.PolyCurve;
using LineSegment = Tekla.Structures.Geometry3d.LineSegment;
using Tekla.Structures.Geometry3d;
using GH_IO.Types;
using Tekla.Structures.Catalogs;
using System.Reflection.Emit;
using System.Security.Permissions;
using Connection = Tekla.Structures.Model.Connection;

namespace ZenviNia.Structure.TEKLA
{
   public abstract class TEKLAModelObject : StructObj
   {
      /// <summary>
      /// Any negative value means no phase is assigned.
      /// </summary>
      internal int Phase = -1;
      internal List<TEKLAUserProperty> UserProperties = new List<TEKLAUserProperty>();
      public TEKLAModelObject() : base() { }
      internal TEKLAModelObject(TEKLAModelObject tmo) : base(tmo) {}
      
      internal bool ApplyPhaseAndProperties(Tekla.Structures.Model.ModelObject mo, TEKLAPart.GenerateOptions pgo)
      {
         bool modified = false;
         // A phase number that is missing from PhasesByNumber is skipped without any message.
         if (Phase >= 0 && pgo.PhasesByNumber.ContainsKey(Phase)) { modified = true; mo.SetPhase(pgo.PhasesByNumber[Phase]); }
         // A failed property is reported along with its current value, or a note that it does not
         // exist. The loop still goes on, and a non-empty list still counts as modified.
         if(UserProperties.Count > 0) { modified = true; foreach (TEKLAUserProperty tu in UserProperties) { if (!tu.ApplyTo(mo)) { valleBex.printMessage("Unable to assign GUIDs to Tekla property " + tu.PropertyName); string tg = ""; if (mo.GetUserProperty(tu.PropertyName, ref tg)) valleBex.printMessage("Value already set to " + tg); else valleBex.printMessage("Property does not exist"); } } }
         // The result of Modify is the method's result.
         if (modified) return mo.Modify();
         return true;
      }      
   }
}
