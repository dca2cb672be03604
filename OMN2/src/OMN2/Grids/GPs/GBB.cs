using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OMN2.Grids.GPs;
using OMN2.Utils;

namespace OMN2.Grids.GPs
{
    [Serializable]
    public class GBB
    {
		
        /// <summary>
        /// OBJ_TYPE !!!NOT CLASS TYPE!!! used to recognize class type and call the ReadZone method of GBB
        /// </summary>
        private const int ObjType = 3;

        /// <summary>
        /// OBJECT_VERSION !!!CURRENT POLYGON CLASS VERSION!!!
        /// </summary>
        int ObjVersion = 101;
        /// <summary>
        /// GPs that define a rectangle in the current space as a geneirc bounding box not necessarily parallel to axes in the current space. Normally one pair is enough, except when working in WM, in wich case two pairs are necessary to split the poles cap. 
        /// </summary>
        public List<System.Tuple<GP, GP>> GPRects = new List<Tuple<GP, GP>>();


        #region Constructors
        /// <summary>
        /// Default constructor, initializes the instance without variable.
        /// </summary>
        public GBB()
        {
        }

        /// <summary>
        /// Initializes the instance with a filename
        /// </summary>
        /// <param name="aFileName"></param>
        public GBB(string aFileName)
        {
            this.LoadFromFile(aFileName);
        }

        /// <summary>
        /// Initializes the instance with a Stream
        /// </summary>
        /// <param name="aStream"></param>
        public GBB(Stream aStream)
        {
            this.LoadFromStream(aStream);
        }
        #endregion

        #region Methodes
        public void LoadFromFile(string filename)
        {
            using (var fs = File.OpenRead(filename))
            {
                var bw = new BinaryReader(fs);
                LoadFromStream(bw);
            }
        }

        public void LoadFromStream(Stream stream)
        {
            var aReader = new BinaryReader(stream);
            LoadFromStream(aReader);
        }

        public void LoadFromStream(BinaryReader aReader)
        {
			
            int curObjType = aReader.ReadInt32();
            int curObjVersion = aReader.ReadInt32();
            if (curObjVersion > 100)
                aReader.ReadInt32();//gp.datum() Not used, is added for future use (all gp are new in any datum)
            this.GPRects.Clear();
            bool bSimpleVersion = aReader.ReadInt32() == 1;
            //GBB was saved with its simple version
            if (bSimpleVersion)
            {
                var minGP = new GP(aReader);
                var maxGP = new GP(aReader);
                this.GPRects.Add(new Tuple<GP, GP>(minGP, maxGP));


                GP p2 = new GP(aReader);
                var angle_HDG = aReader.ReadSingle();	 // HDG axial angle of the rectangle relative to this current space
                // long-axis scale factor of the rectangle in this current space
                var scale_x = aReader.ReadSingle();
                // Used for rectangles that are not square
                var scale_y = aReader.ReadSingle();
                // short-axis scale factor of the rectangle in the current space
                // Used for rectangles that are not square
                var scale_h = aReader.ReadSingle();		// vertical scale of the rectangle in the current space
                var reservedSpare = aReader.ReadInt32();
            }
            //GBB was saved with its iteretime version
            else
            {
                int numberOfPairs = aReader.ReadInt32();
                for (int i = 0; i < numberOfPairs; i++)
                {
                    var curObjType1 = aReader.ReadInt32();
                    var curObjVersion1 = aReader.ReadInt32();
                    if (curObjVersion > 100)
                        aReader.ReadInt32();	//gp1.datum() Not used, is added for future use (all gp are new in any datum)
                    aReader.ReadInt32();	//Type is always 1 and not used, is still kept here for compatibility with the old version
                    var minGP = new GP(aReader);
                    var maxGP = new GP(aReader);
					
                    this.GPRects.Add(new Tuple<GP, GP>(minGP, maxGP));


                    GP p2 = new GP(aReader);
                    float angle_HDG = aReader.ReadSingle();
                    float scale_x = aReader.ReadSingle();
                    float scale_y = aReader.ReadSingle();
                    float scale_h = aReader.ReadSingle();
                    var reservedSpare = aReader.ReadInt32();
                }

            }

            //Here not needed to calculate NW and SE point.

        }

        /// <summary>
        /// Saves the content of the instance to the defined file.
        /// </summary>
        /// <param name="filename"></param>
        public void SaveToFile(string filename)
        {
            using (FileStream fs = File.Open(filename, FileMode.Create, FileAccess.Write))
            {
                BinaryWriter aWriter = new BinaryWriter(fs);
                SaveToStream(aWriter);
            }
        }

        /// <summary>
        /// Saves the content of the instance to the given Stream.
        /// </summary>
        /// <param name="aWriter"></param>
        public void SaveToStream(BinaryWriter aWriter)
        {
            //Save Header
            aWriter.Write(GBB.ObjType);
            aWriter.Write(ObjVersion);
            aWriter.Write((int)this.GPRects.First().Item1.Datum());
            if (this.GPRects.Count == 1)
            {
                //One GP, Rect in one block
				
                aWriter.Write((int)1);
                this.GPRects.First().Item1.CustomSaveToStream(aWriter);
                this.GPRects.First().Item2.CustomSaveToStream(aWriter);
				
                this.GPRects.First().Item2.CustomSaveToStream(aWriter);
				
                aWriter.Write((float)this.GPRects.First().Item1.xValue);
                aWriter.Write((float)this.GPRects.First().Item2.xValue);
                aWriter.Write((float)this.GPRects.First().Item1.yValue);
                aWriter.Write((float)this.GPRects.First().Item2.yValue);
                aWriter.Write((int)1);
            }
            else
            {
                //Many GP, Rect in blocks of rect
                aWriter.Write((int)2);
                aWriter.Write((int)(this.GPRects.Count()));
                foreach (var curGB in this.GPRects)
                {
                    aWriter.Write(GBB.ObjType);
                    aWriter.Write(ObjVersion);
                    aWriter.Write((int)this.GPRects.First().Item1.Datum());
                    aWriter.Write((int)1);
                    curGB.Item1.CustomSaveToStream(aWriter);
                    curGB.Item2.CustomSaveToStream(aWriter);
                    curGB.Item2.CustomSaveToStream(aWriter);
                    aWriter.Write((float)curGB.Item1.xValue);
                    aWriter.Write((float)curGB.Item2.xValue);
                    aWriter.Write((float)curGB.Item1.yValue);
                    aWriter.Write((float)curGB.Item2.yValue);
                    aWriter.Write((int)this.GPRects.Count());

                }
            }
        }

        #endregion Methodes

    }

}
