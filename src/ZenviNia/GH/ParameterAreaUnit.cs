/*
 * Makes Units.Area a parameter type through ggEnumParam, under a fixed component Guid.
 */
using System;
using Grasshopper;
using Grasshopper.Kernel;

namespace ZenviNia.GH
{
  public class ParameterAreaUnit : ggEnumParam<Units.Area>
  {
    public ParameterAreaUnit() { }
    public override Guid ComponentGuid
    { get { return new Guid("0b65c8b0-f059-4f20-8d8f-790474dfc966"); } }
  }
}
