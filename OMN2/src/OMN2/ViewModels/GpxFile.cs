/*
 * One GPX file of the cloud GPX table as the cloud files window lists it: its row id, folder and
 * file name, and whether the user has selected it.
 */
namespace OMN2.Data.Entities
{
    public class GpxFile
    {
        public string Id { get; set; }
        public string Folder { get; set; }
        public string FileName { get; set; }
        public bool IsSelected { get; set; }
    }
}
