/*
 * Holds two small value objects used when creating Tekla model data. TEKLAUserProperty stores one
 * named user property as a real, an integer or a text value and writes it to a Tekla model object.
 * TEKLAPhase keeps a phase number, name and comment, and by default is applicable to every IFC
 * product.
 */
using System;
using System.Collections.Concurrent;
using GH_IO.Serialization;

using ZenviNia.Ifc;
using ZenviNia.Structure;

using Rhino.Geometry;
using System.ServiceModel.Channels;
using Tekla.Structures.Geometry3d;

namespace ZenviNia.Structure.TEKLA
{
    public class TEKLAUserProperty
    {
        private enum PropertyValueKind { Real, Integer, Text };

        /// <summary>
        /// Selects which of the three value fields is used; the other two keep their defaults.
        /// </summary>
        private PropertyValueKind mType = PropertyValueKind.Text;

        private double mDbl = 0;
        private int mInt = 0;
        private string mTxt = "";
        internal string PropertyName = "";
        internal Guid PropertyId = Guid.Empty;
        internal TEKLAUserProperty(string n, double val) { PropertyName = n; mDbl = val; mType = PropertyValueKind.Real; }
        internal TEKLAUserProperty(string n, int val) { PropertyName = n; mInt = val; mType = PropertyValueKind.Integer; }
        internal TEKLAUserProperty(string n, string val) { PropertyName = n; mTxt = val; mType = PropertyValueKind.Text; }
        /// <summary>
        /// Calls the SetUserProperty overload matching the stored kind and returns that call's
        /// success flag; text is the fallback case.
        /// </summary>
        internal bool ApplyTo(Tekla.Structures.Model.ModelObject p)
        {
            switch(mType)
            {
                case PropertyValueKind.Real:
                    return p.SetUserProperty(PropertyName, mDbl);
                case PropertyValueKind.Integer:
                    return p.SetUserProperty(PropertyName, mInt);
                default:
                    return p.SetUserProperty(PropertyName, mTxt);
            }
        }
        public override string ToString()
        {
            // Prints the name followed by only the active value, e.g. "Weight 2.5" for a real
            // property.
            return PropertyName + " " + (mType == PropertyValueKind.Real ? mDbl.ToString() : (mType == PropertyValueKind.Integer ? mInt.ToString() : mTxt));
        }
    }

    public class TEKLAPhase : StructObj
    {
        internal string Comment = "";
        public TEKLAPhase() : base() { }
        internal TEKLAPhase(string name, int number, string comment) : base(number, name) { this.Comment = comment; }

        public override string ToString()
        {
            return ID.ToString() + "; " + Name + "; " + Comment;
        }
        /// <summary>
        /// The base phase accepts every product; subclasses can override this to limit which
        /// products it is applied to.
        /// </summary>
        internal virtual bool IsApplicable(DatabaseIfc model, IfcProduct part, IfcElement counterpart)
        {
            return true;
        }
    }
}
