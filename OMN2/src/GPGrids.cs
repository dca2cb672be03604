#region "GPGrid Lat/Lon (OSGB)"

#region "OSI National Grid"
#endregion

#region "OSI Lat/Lon"
#endregion

#region "OS Grid"

#endregion

#region "OS Lat/Lon"


#endregion
#endregion
