/*
 * Save and load by file name; Create takes a directory instead.
 */
namespace OMN2.Map
{
	internal interface IGB
	{
		void Save(string fileName);

		void Load(string fileName);

		void Create(string directory);
	}
}
