/*
 * Tests the model's id-keyed collections and plate-property lookup: adding an object with id 0
 * gives it the lowest free id starting at 1 and sets its owner, an object with a preset id keeps
 * that slot, removal frees a slot that the next add reuses, and FindOrAddProp2D returns an
 * existing property or makes one with the next id. The assembly attribute turns off parallel runs
 * for every test class, since the first test works on the static ModelStore.Model and other tests
 * set process-wide environment variables.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Xunit;
using ZenviNia.Structure;
using ZenviNia.Structure.Props;
using ZenviNia.Structure.TEKLA;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StructureModelTests
{
    [Fact]
    public void ModelHoldsObjectsGivesIdsAndRemovesById()
    {
        StructureModel model = ModelStore.Model;
        // Emptying the shared model first makes the ids asserted below start at 1 whatever ran
        // before.
        model.Data.ResetAll(true);
        TEKLABeam first = new TEKLABeam(0), second = new TEKLABeam(0);
        Assert.True(model.Data.Beams.Add(first));
        model.Data.Beams.Add(second);
        Assert.Equal(new[] { 1, 2 }, new[] { first.ID, second.ID });
        Assert.Same(model, first.m_owner);

        ContourPlatePart plate = new ContourPlatePart { Name = "P1" };
        model.Data.Nodes.Add(plate);
        model.Data.Phases.Add(new TEKLAPhase("Erection", 3, ""));
        Assert.Same(plate, model.Data.Nodes.getByName("P1"));
        Assert.NotNull(model.Data.Phases.getByID(3));

        Assert.Same(first, model.Data.Beams.RemoveByID(1, true));
        // Removing id 1 leaves a null slot: Count falls to 1 while Last stays 2, because slot 2 is
        // still the highest one in use.
        Assert.Null(model.Data.Beams[1]);
        Assert.Equal(1, model.Data.Beams.Count);
        Assert.Equal(2, model.Data.Beams.Last);
        // The freed slot is given again before the array grows.
        TEKLABeam third = new TEKLABeam(0);
        model.Data.Beams.Add(third);
        Assert.Equal(1, third.ID);
    }

    [Fact]
    public void AnObjectWithAnIdKeepsItsSlotAndTheArrayGrows()
    {
        StructureModel model = new StructureModel(0.0001);
        TEKLABeam beam = new TEKLABeam(40);
        model.Data.Beams.Add(beam);
        Assert.Same(beam, model.Data.Beams.getByID(40));
        // NextFreeId(1) is 1 because slot 1 is empty; NextFreeId(40) is 41 because 40 is taken. An
        // id past the array's end gives null on removal.
        Assert.Equal(1, model.Data.Beams.NextFreeId(1));
        Assert.Equal(41, model.Data.Beams.NextFreeId(40));
        Assert.Null(model.Data.Beams.RemoveByID(400, true));
    }

    [Fact]
    public void PlatePropertiesAreReusedByThicknessNameAndFinish()
    {
        StructureModel model = new StructureModel(0.0001);
        Struct2DProp p12 = model.Data.FindOrAddProp2D(12, "Steel", "Steel", "", false);
        // The thickness is given as 12 and held as 0.012, a division by 1000.
        Assert.Equal(0.012, p12.mThickness, 9);
        Assert.Equal(1, p12.ID);
        Assert.Same(p12, model.Data.FindOrAddProp2D(12, "Steel", "Steel", "", false));
        Assert.Equal("Steel12", p12.Name);
        // Only the third argument differs, so a new property is made with the next id, 2.
        Struct2DProp other = model.Data.FindOrAddProp2D(12, "Steel", "Galvanised", "", false);
        Assert.NotSame(p12, other);
        Assert.Equal(2, other.ID);
        Assert.NotSame(p12, model.Data.FindOrAddProp2D(20, "Steel", "Steel", "", false));
    }
}
