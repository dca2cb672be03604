namespace OMN2.Grids.GPs
{
    /// <summary>
    /// Stores the solution of a gp //DTL and is used for sorting.
    /// </summary>
    public class GDElement
    {
        /// <summary>		
        /// OBJ_TYPE  tells the name of the class
        /// </summary>		
        private const string OBJ_TYPE = "ObjType";

        private int _OBJ_TYPE = 4;

        public int ObjType
        {
            get { return _OBJ_TYPE; }
            set { _OBJ_TYPE = value; }
        }

        private const string DISTANCE = "Distance";

        private double _DISTANCE;

        /// <summary>
        /// DISTANCE the distance between the gp and the point//DTL in the same dimension.
        /// </summary>
        public double Distance
        {
            get { return _DISTANCE; }
            set { _DISTANCE = value; }
        }
		
        private const string DISTANCE_3D = "Distance3D";
        private double _DISTANCE_3D = -9999.9;
        /// <summary>
        /// DISTANCE the 3 dimensional distance between the gp and the point//DTL in the same dimension.
        /// </summary>
        public double Distance3D
        {
            get { return _DISTANCE_3D; }
            set { _DISTANCE_3D = value; }
        }



    }
}
