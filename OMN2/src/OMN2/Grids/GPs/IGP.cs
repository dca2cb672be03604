/*
 * Grid point contract holding x, y and height values, with binary stream load and save, formatted
 * strings, cloning, equality checks and datum conversion; Save, inherited from IPersistObject,
 * returns an IGPElement.
 */
using System.IO;
using OMN2.Grids;

namespace OMN2.Grids.GPs
{
	public interface IGP : IPersistObject<IGPElement>
	{
		string GridType { get; }

		double heightValue { get; set; }

		double xValue { get; set; }

		double yValue { get; set; }

		int objTypeValue { get; }

		enGridType iGridType { get; }

		void CustomSaveToStream(BinaryWriter aWriter);

		void CustomLoadFromStream(BinaryReader aReader);

		string ToString(int aPrecision, bool aSpaces = true);

		string Easting(bool aConvert = true);

		string Northing(bool aConvert = true);

		string ToStringUnit();

		IGP Clone();

		bool Equals(IGP gp);

		bool Equals(double x, double y, double height);

		GPDatum Datum();

		IGP ConvertToGeneric(ref IGP targetPoint);
	}
}
