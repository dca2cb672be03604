using System;
using System.IO;

namespace OMN2.Grids.GPs
{
    [Serializable()]
    public abstract class GPBase : IGP, IPersistObject<IGPElement>
    {

        #region Fields
        protected double x;
        protected double y;
        protected double height;
        #endregion

        #region Properties
        /// <summary>
        /// OBJ_TYPE not the object type, but used to recognize class type in the GBB 
        /// </summary>
        public abstract int ObjType { get; }
		

        public virtual int ObjVersion { get { return 100; } }

        public int objTypeValue { get { return this.ObjType; } }

        public double heightValue
        {
            get { return height; }
            set { height = value; }
        }

        public double xValue
        {
            get { return x; }
            set { x = value; }
        }

        public double yValue
        {
            get { return y; }
            set { y = value; }
        }

        /// <summary>
        /// Returns the name of the grid as a string.
        /// </summary>
        public abstract string GridType { get; }

        /// <summary>
        /// Returns A enumeration representing the type of the grid.
        /// </summary>
        public abstract enGridType iGridType { get; }
        #endregion

        #region Methods definition
        public abstract GPDatum Datum();


        public string Easting(bool aConvert = true)
        {
            return (x / 1000.0).ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(2, '0');
        }

        public string Northing(bool aConvert = true)
        {
            return (y / 1000.0).ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(2, '0');
        }

        public virtual string ToString(int aPrecision, bool aSpaces = true)
        {
            return ToString();
        }

        protected void CopyTo(ref GPBase gp)
        {
        }


        public abstract bool Equals(double x, double y, double height);

        /// <summary>
        /// Clones the current instance.
        /// </summary>
        /// <returns>Returns a cloaned instance from the current object.</returns> 
        public IGP Clone()
        {
            return (IGP)this.MemberwiseClone();
        }

        /// <summary>
        /// Converts an IGP that is not known to a generic instance to an IGP that is known to a generic instance.
        /// </summary>
        /// <param name="sourcePoint">An IGP in unknown datum.</param>
        /// <returns>It returns a generic IGP.</returns>
        public abstract IGP ConvertToGeneric(ref IGP sourcePoint);

        /// <summary>
        /// Tests for equality between the specified Object and this instance.
        /// </summary>
        /// <param name="gp"> The object to be compared with this one.</param>
        /// <returns> True if both objects are equal; False otherwise. </returns>
        public abstract bool Equals(IGP gp);

        /// <summary>
        /// Serializes an instance into an IGPELEMENT that can be saved to disk. 
        /// </summary>
        /// <returns></returns>
        public abstract IGPElement Save();

        public abstract void CustomSaveToStream(BinaryWriter aWriter);

        public abstract void CustomLoadFromStream(BinaryReader aReader);
        /// <summary>
        /// Represents the instance in a string. 
        /// </summary>
        /// <returns>Retuns the instance as string.</returns>
        public abstract string ToStringUnit();
        #endregion
    }
}
