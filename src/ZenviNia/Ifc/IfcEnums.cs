namespace ZenviNia.Ifc
{
    /// <summary>
    /// IFC schema releases, oldest first, so releases compare by order (IFC2x3 &lt; IFC4 &lt; IFC4A1
    /// &lt; IFC4X3).
    /// </summary>
    public enum ReleaseVersion { IFC2x3, IFC4, IFC4A1, IFC4X3 }
    /// <summary>
    /// Model view of a database. Ifc4NotAssigned, Ifc4Reference and Coordination View 2.0 (what
    /// the export picks when the model is IFC4) are IFC4 views, the others IFC2x3.
    /// </summary>
    public enum ModelView { Ifc2x3NotAssigned, Ifc4NotAssigned, Ifc4Reference, COORDINATIONVIEW, COORDINATIONVIEW_V2 }
    /// <summary>
    /// IFC cardinal points: 1 to 9 are the bottom, middle and top rows from left to right, 10 the
    /// centroid; DEFAULT (0) is the profile's own origin.
    /// </summary>
    public enum IfcCardinalPointReference { DEFAULT, BOTLEFT, BOTMID, BOTRIGHT, MIDLEFT, MID, MIDRIGHT, TOPLEFT, TOPMID, TOPRIGHT, CENTROID }

    public enum IfcAssemblyPlaceEnum { SITE, FACTORY, NOTDEFINED }
    public enum IfcElementAssemblyTypeEnum { ACCESSORY_ASSEMBLY, ARCH, BEAM_GRID, BRACED_FRAME, GIRDER, REINFORCEMENT_UNIT, RIGID_FRAME, SLAB_FIELD, TRUSS, USERDEFINED, NOTDEFINED }
    public enum IfcBeamTypeEnum { BEAM, JOIST, HOLLOWCORE, LINTEL, SPANDREL, T_BEAM, USERDEFINED, NOTDEFINED }
    public enum IfcPlateTypeEnum { CURTAIN_PANEL, SHEET, USERDEFINED, NOTDEFINED }
    public enum IfcSlabTypeEnum { FLOOR, ROOF, LANDING, BASESLAB, USERDEFINED, NOTDEFINED }
    public enum IfcFastenerTypeEnum { GLUE, MORTAR, WELD, USERDEFINED, NOTDEFINED }
    public enum IfcMechanicalFastenerTypeEnum { ANCHORBOLT, BOLT, DOWEL, NAIL, NAILPLATE, RIVET, SCREW, SHEARCONNECTOR, STAPLE, STUDSHEARCONNECTOR, USERDEFINED, NOTDEFINED }
    public enum IfcVoidingFeatureTypeEnum { CUTOUT, NOTCH, HOLE, MITER, CHAMFER, EDGE, USERDEFINED, NOTDEFINED }
    public enum IfcBooleanOperator { UNION, INTERSECTION, DIFFERENCE }
    public enum IfcTransitionCode { DISCONTINUOUS, CONTINUOUS, CONTSAMEGRADIENT, CONTSAMEGRADIENTSAMECURVATURE }
    public enum IfcLayerSetDirectionEnum { AXIS1, AXIS2, AXIS3 }
    public enum IfcDirectionSenseEnum { POSITIVE, NEGATIVE }
    public enum IfcUnitEnum { LENGTHUNIT, AREAUNIT, VOLUMEUNIT, MASSUNIT, TIMEUNIT, PLANEANGLEUNIT, FORCEUNIT, PRESSUREUNIT, THERMODYNAMICTEMPERATUREUNIT, USERDEFINED }
    public enum IfcSIPrefix { EXA, PETA, TERA, GIGA, MEGA, KILO, HECTO, DECA, DECI, CENTI, MILLI, MICRO, NANO, PICO, FEMTO, ATTO }
    public enum IfcSIUnitName { METRE, SQUARE_METRE, CUBIC_METRE, GRAM, SECOND, RADIAN, NEWTON, PASCAL, KELVIN, DEGREE_CELSIUS }
    public enum IfcDerivedUnitEnum { DYNAMICVISCOSITYUNIT, MASSDENSITYUNIT, MODULUSOFELASTICITYUNIT, MOMENTOFINERTIAUNIT, SECTIONMODULUSUNIT, SHEARMODULUSUNIT, THERMALEXPANSIONCOEFFICIENTUNIT, LINEARFORCEUNIT, PLANARFORCEUNIT, TORQUEUNIT, USERDEFINED }
}
