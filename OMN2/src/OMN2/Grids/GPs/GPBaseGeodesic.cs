namespace OMN2.Grids.GPs
{
    public abstract class GPBaseGeodesic : GPBase
    {
        #region Constructors
		
        /// <summary>
        /// Initializes a new geodesic GP.
        /// </summary>
        protected GPBaseGeodesic() { }
		
        #endregion Constructors
    }

}
