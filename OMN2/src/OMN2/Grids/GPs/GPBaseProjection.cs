using System;
using System.IO;

namespace OMN2.Grids.GPs
{
    [Serializable()]
    public abstract class GPBaseProjection : GPBase
    {

        #region Constructors
        public GPBaseProjection()
        {
        }
        /// <summary>
        /// Constructor for given inputs.
        /// </summary>
        /// <param name="igpElement">IGPElement to with the GP should be defined.</param>
        public GPBaseProjection(IGPElement igpElement)
        {
            this.x = igpElement.x;
            this.y = igpElement.y;
            this.height = igpElement.Height;
        }
        #endregion Constructors

        /// <summary>
        /// Checks if the X,Y,Height matches those of the instance.
        /// </summary>
        /// <param name="x">Double value.</param>
        /// <param name="y">Double value.</param>
        /// <param name="height">Double value.</param>
        /// <returns>Returns value which tells if the given x , y , height matches those of the instance.</returns>
        public override bool Equals(double x, double y, double height)
        {
            if (this.x != x)
                return false;

            if (this.y != y)
                return false;

            if (this.height != height)
                return false;

            return true;
        }

        /// <summary>
        /// Checks if the gp matches those of the instance.
        /// </summary>
        /// <param name="gp">GP value.</param>
        /// <returns>Returns value which tells if the give gp , x , y , height matches those of the instance.</returns>
        public override bool Equals(IGP gp)
        {
            return gp.Equals(this.x, this.y, this.height);
        }

        public override void CustomLoadFromStream(BinaryReader aReader)
        {
            var curObjType = aReader.ReadInt32();
            var curObjVersion = aReader.ReadInt32();
            var tmpX = aReader.ReadDouble();
            this.x = tmpX;
            var tmpY = aReader.ReadDouble();
            this.y = tmpY;
            var tmpheight = aReader.ReadDouble();
            this.height = tmpheight;

        }

        //header within the mission file
        public override IGPElement Save()
        {
            return new IGPElement { ObjType = this.ObjType, x = this.x, y = this.y, Height = this.height };
        }

        public override void CustomSaveToStream(BinaryWriter aWriter)
        {
            aWriter.Write(this.ObjType);
            aWriter.Write(this.ObjVersion);
            aWriter.Write((x));
            aWriter.Write(y);
            aWriter.Write(height);
        }
    }
}
