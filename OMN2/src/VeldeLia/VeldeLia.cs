/*
 * Enums for the map use category and three package format values.
 */
namespace VeldeLia
{
    public enum MapUse
    {
        PersonalUse,
        Business,
        Education
    };

    public enum PackageFormat
    {
        v06,   
        v12,  
        wgs84  
    }
}
