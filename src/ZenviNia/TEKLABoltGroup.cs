/*
 * Abstract base for a bolt group that holds bolt properties, nut, washer and hole flags, two
 * positions and the parts it joins. It writes these onto a Tekla BoltGroup, and subclasses supply
 * the Tekla object and display meshes. ApplyToBoltGroup scales the positions by 1000, assigns
 * parts, and then copies properties and flags, or turns the bolt off when no properties are set.
 * UpdateIfcElement adds an IFC fastener type through the properties object.
 */
using System.Collections.Generic;
using System.Linq;
using ZenviNia.Structure;
using ZenviNia.Structure.TEKLA;
using Rhino;
using Rhino.Geometry;
using Tekla.Structures;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Point = Tekla.Structures.Geometry3d.Point;

namespace ZenviNia
{
	namespace Structure
	{
		namespace TEKLA
		{
			public abstract class TEKLABoltGroup:TEKLAModelObject
			{
				internal TEKLABoltProperties BoltProperties = null;
				/// <summary>
				/// Stored in model scale; ApplyToBoltGroup multiplies each coordinate by 1000.
				/// </summary>
				internal Point3d FirstPosition, SecondPosition ;
				internal abstract BoltGroup generateTEKLAObject(Part p, TEKLAPart.GenerateOptions options);
				internal abstract List<Mesh> GetMeshes();
				public class TEKLABoltProperties
				{
					internal bool Bolt = true, BoltTypeFlag = true, ThreadInMaterial = false;
					internal double BoltSize = 0, Length = 0, CutLength = 0, ExtraLength = 0, Tolerance = 0, SlottedHoleX = 0, SlottedHoleY = 0;
					internal string BoltStandard = "";
					internal BoltRotateSlots RotateSlots = BoltRotateSlots.PARALLEL;
					internal bool ExtraFlag = false;
					internal TEKLABoltProperties()
					{
					}
					/// <summary>
					/// Sets Bolt to false, so the group holds only holes, and fills in just
					/// diameter, cut length and standard.
					/// </summary>
					internal TEKLABoltProperties(double dDiameter, double dCutLength, string s)
					{
						Bolt = false;
						BoltSize = dDiameter;
						BoltStandard = s;
						CutLength = dCutLength;
					}
					/// <summary>
					/// All lengths and slot sizes are stored unscaled. ApplyTo multiplies each by
					/// 1000.
					/// </summary>
					internal TEKLABoltProperties(bool bBolt, bool bSite, bool bThreadInMaterial, double dDiameter, double dCutLength, double dExtraLength, double dTolerance, string name, BoltRotateSlots BRS, TEKLABoltActive tba, double dSlotX, double dSlotY, double dLength)
					{
						Bolt = bBolt;
						BoltTypeFlag = bSite;
						ThreadInMaterial = bThreadInMaterial;
						BoltSize = dDiameter;
						Length = dLength;
						CutLength = dCutLength;
						ExtraLength = dExtraLength;
						Tolerance = dTolerance;
						BoltStandard = name;
						RotateSlots = BRS;
						SlottedHoleX = dSlotX;
						SlottedHoleY = dSlotY;
					}
					internal void ApplyTo(BoltGroup bg)
					{
						bg.Bolt = Bolt;
						// An empty standard leaves the BoltGroup's current standard in place.
						if (!string.IsNullOrEmpty(BoltStandard))
							bg.BoltStandard = BoltStandard;
						bg.BoltSize = BoltSize * 1000;
						if (BoltTypeFlag)
							bg.BoltType = BoltGroup.BoltTypeEnum.BOLT_TYPE_SITE;
						else
							bg.BoltType = BoltGroup.BoltTypeEnum.BOLT_TYPE_WORKSHOP;
						bg.CutLength = CutLength * 1000;
						bg.ExtraLength = ExtraLength * 1000;
						// NONE gives oversized holes. Any other value gives slotted holes, with
						// the slot rotation cast by its numeric value.
						if (RotateSlots == BoltRotateSlots.NONE)
							bg.HoleType = BoltGroup.BoltHoleTypeEnum.HOLE_TYPE_OVERSIZED;
						else
						{
							bg.HoleType = BoltGroup.BoltHoleTypeEnum.HOLE_TYPE_SLOTTED;
							bg.RotateSlots = (BoltGroup.BoltRotateSlotsEnum)RotateSlots;
						}
						bg.Length = Length * 1000;
						if (ThreadInMaterial)
							bg.ThreadInMaterial = BoltGroup.BoltThreadInMaterialEnum.THREAD_IN_MATERIAL_YES;
						else
							bg.ThreadInMaterial = BoltGroup.BoltThreadInMaterialEnum.THREAD_IN_MATERIAL_NO;

						bg.Tolerance = Tolerance * 1000;
						bg.SlottedHoleX = SlottedHoleX * 1000;
						bg.SlottedHoleY = SlottedHoleY * 1000;
					}
					/// <summary>
					/// Cached, so AddIfcFastener creates the fastener type and its property set at
					/// most once per properties object. Later calls, even with another database, do
					/// nothing.
					/// </summary>
					internal ZenviNia.Ifc.IfcMechanicalFastenerType FastenerType = null;
					internal void AddIfcFastener(ZenviNia.Ifc.DatabaseIfc db)
					{
						if (FastenerType == null)
						{
							ZenviNia.Ifc.IfcPropertySet ps = ZenviNia.Ifc.IfcMechanicalFastener.createPropertySet(db, BoltSize, CutLength, 0, 0, "", "", "", "", new List<int>());
							FastenerType = new ZenviNia.Ifc.IfcMechanicalFastenerType(db, StringResources.LookupString(17633), BoltSize, CutLength, ZenviNia.Ifc.IfcMechanicalFastenerTypeEnum.BOLT, new List<int>());
							if (ps != null)
								FastenerType.HasPropertySets.Add(ps);
							if (!string.IsNullOrEmpty(BoltStandard))
							{
								// IFC2x3 files get a classification reference for the standard;
								// other releases get an IfcClassification.
								if (db.Release == ZenviNia.Ifc.ReleaseVersion.IFC2x3)
									new ZenviNia.Ifc.IfcRelAssociatesClassification(new ZenviNia.Ifc.IfcClassificationReference(db) { Name = BoltStandard }, FastenerType);
								else
									new ZenviNia.Ifc.IfcRelAssociatesClassification(new ZenviNia.Ifc.IfcClassification(db, BoltStandard), FastenerType);
							}
						}
					}
				}
				/// <summary>
				/// Member order matters: ApplyTo casts these values to Tekla's slot enum by number,
				/// so ODD, EVEN and PARALLEL must keep positions 0, 1 and 2.
				/// </summary>
				public enum BoltRotateSlots { ODD, EVEN, PARALLEL, NONE }
				public class TEKLABoltActive
				{
					internal bool Nut1 = true, Nut2 = false, Hole1 = true, Hole2 = true, Hole3 = true, Hole4 = true, Hole5 = true;
					internal bool Washer1 = false, Washer2 = false, Washer3 = true;
					internal TEKLABoltActive()
					{
					}
					internal TEKLABoltActive(bool bNut1, bool bNut2, bool bHole1, bool bHole2, bool bHole3, bool bHole4, bool bHole5, bool bWasher1, bool bWasher2, bool bWasher3)
					{
						Nut1 = bNut1 ;
						Nut2 = bNut2 ;
						Hole1 = bHole1 ;
						Hole2 = bHole2;
						Hole3 = bHole3;
						Hole4 = bHole4;
						Hole5 = bHole5;
						Washer1 = bWasher1;
						Washer2 = bWasher2;
						Washer3 = bWasher3;
					}
					internal void ApplyTo(BoltGroup bg)
					{
						bg.Nut1 = Nut1;
						bg.Nut2 = Nut2;
						bg.Hole1 = Hole1;
						bg.Hole2 = Hole2;
						bg.Hole3 = Hole3;
						bg.Hole4 = Hole4;
						bg.Hole5 = Hole5;
						bg.Washer1 = Washer1;
						bg.Washer2 = Washer2;
						bg.Washer3 = Washer3;
					}
				}
				internal TEKLABoltActive BoltActive = new TEKLABoltActive();
				/// <summary>
				/// Parts to bolt to. The first becomes PartToBoltTo, and the others are added as
				/// further bolted parts.
				/// </summary>
				internal List<TEKLAPart> Parts = new List<TEKLAPart>();
				internal List<Part> TeklaParts = new List<Part>();
				internal TEKLABoltGroup()
				{
				}
				internal TEKLABoltGroup(TEKLABoltProperties props, TEKLABoltActive actives, List<TEKLAPart> lp)
				{
					BoltProperties = props;
					// Null actives keep the default flags, and a null part list leaves Parts
					// empty.
					if (actives!=null)
						BoltActive = actives;
					if (lp!=null)
						Parts.AddRange(lp);
				}

				internal void ApplyToBoltGroup(BoltGroup bg, Part p, TEKLAPart.GenerateOptions options)
				{
					bg.FirstPosition = new Point(FirstPosition.X * 1000, FirstPosition.Y * 1000, FirstPosition.Z * 1000);
					bg.SecondPosition = new Point(SecondPosition.X * 1000, SecondPosition.Y * 1000, SecondPosition.Z * 1000);
					bg.PartToBeBolted = p;
					// With no listed parts, the bolted part is also used as the part to bolt to.
					if (Parts.Count>0)
					{
						// Calls GetModelPart on each listed part to get its Tekla part.
						bg.PartToBoltTo = Parts[0].GetModelPart(options);
						foreach (TEKLAPart part in Parts.Skip(1))
							bg.AddOtherPartToBolt(part.GetModelPart(options));
					}
					else
						bg.PartToBoltTo = p;
					// Without properties, the group keeps its positions and parts but has no bolt.
					if (BoltProperties == null)
					{
						bg.Bolt = false;
						return;
					}
					BoltProperties.ApplyTo(bg);
					if (BoltActive != null)
						BoltActive.ApplyTo(bg);
					if (BoltProperties.BoltTypeFlag)
						bg.BoltType = BoltGroup.BoltTypeEnum.BOLT_TYPE_SITE;
					else
						bg.BoltType = BoltGroup.BoltTypeEnum.BOLT_TYPE_WORKSHOP;
				}

				internal virtual bool UpdateIfcElement(ZenviNia.Ifc.IfcProduct ip, ZenviNia.Ifc.IfcElement ifcElement)
				{
					// Unlike ApplyToBoltGroup, this needs BoltProperties to be set. The result is
					// true in every case.
					BoltProperties.AddIfcFastener(ifcElement.mDatabase);
					return true;
				}
			}
		}
	}
}
