using System;
using System.Collections.Generic;
using OMN2.Grids;
using System.Drawing;

namespace OMN2Core.Helpers
{
	static class LeastPages
	{
		public static List<PixelRect> GetLeastPages(List<PixelPoint> aPixelPoints, double aOverlap, Size aActualPageSize, int aMTZI)
		{
			Size lOverlapSize = new Size((int)(aActualPageSize.Width * aOverlap), (int)(aActualPageSize.Height * aOverlap)); 
			List<PixelRect> lBBList = new List<PixelRect>();
			lBBList.Add(new PixelRect(new PixelPoint(aPixelPoints[0].x - 1, aPixelPoints[0].y - 1, aPixelPoints[0]._MapTypeZoomID), new PixelPoint(aPixelPoints[0].x + 1, aPixelPoints[0].y + 1, aPixelPoints[0]._MapTypeZoomID)));
			add_pathpairs_to_BBList(ref lBBList, lOverlapSize, ref aPixelPoints, aMTZI);
			List<PixelRect> lBBAdjustedList = new List<PixelRect>();
			foreach(PixelRect lBB in lBBList)
			{
				PixelRect lAdjustedBB = new PixelRect(lBB.Centre(), aActualPageSize.Width, aActualPageSize.Height);
				lBBAdjustedList.Add(lAdjustedBB);
			}
			return lBBAdjustedList;
		}

		private static void add_pathpairs_to_BBList(ref List<PixelRect> aBBList, Size aMaxBBSize, ref List<PixelPoint> aPairList, int aMTZI)
		{
			int lCurrentBB = 0;
			for(int pr = 0; pr < aPairList.Count - 1; ++pr)
			{
				add_line_to_BBList(ref aBBList, ref lCurrentBB, aMaxBBSize, aPairList[pr], aPairList[pr+1], aMTZI);
			}
		}

		private static void add_line_to_BBList(ref List<PixelRect> aBBList, ref int aCurrentBB, Size aMaxBBSize, PixelPoint aaPointInside, PixelPoint aPointOutside, int aMTZI)
		{
			PixelPoint lPointInside = aaPointInside;
			while(true)
			{
				PixelRect lTempBB = aBBList[aCurrentBB].Clone();
				lTempBB.union(aPointOutside);
				// no point on the line is outside so finished.
				if(lTempBB.Width <= aMaxBBSize.Width && lTempBB.Height <= aMaxBBSize.Height)
				{
					aBBList[aCurrentBB].union(aPointOutside);
					break;
				}
										
				// find closest intersection with current BB along the line
				double lLengthAlongLine = 0;
				find_intersection(aBBList[aCurrentBB], lPointInside, aPointOutside, ref lLengthAlongLine);
				PixelPoint lPointOnBound = new PixelPoint(lPointInside.x + (aPointOutside.x - lPointInside.x) * lLengthAlongLine, lPointInside.y + (aPointOutside.y - lPointInside.y) * lLengthAlongLine, aMTZI);
				// find the BB that has the longest interception with this line
				int lMaxBBIndex = aCurrentBB;
				double lMaxLengthOnOutside = 0;
				for(int br = 0; br < aBBList.Count; ++br)
				{
					lTempBB = aBBList[br].Clone();
					lTempBB.union(lPointOnBound);
					int lLeftSpareWidth = Convert.ToInt32(aMaxBBSize.Width - lTempBB.Width);
					int lBottomSpareHeight = Convert.ToInt32(aMaxBBSize.Height - lTempBB.Height);
					if(lBottomSpareHeight >= 0 && lLeftSpareWidth >= 0)
					{
						// the temp bb is an expansion of lPoint on Bounds
						PixelRect lMinCoverBB = new PixelRect(new PixelPoint(lTempBB.Left - lLeftSpareWidth, lTempBB.Bottom - lBottomSpareHeight, aMTZI), 
						                                      new PixelPoint(lTempBB.Right + lLeftSpareWidth, lTempBB.Top + lBottomSpareHeight, aMTZI));
						double lLengthOnOutside = 0;
						find_intersection(lMinCoverBB, lPointOnBound, aPointOutside, ref lLengthOnOutside);
						if(lLengthOnOutside > lMaxLengthOnOutside)
						{
							lMaxLengthOnOutside = lLengthOnOutside;
							lMaxBBIndex = br;
						}
					}
				}
				bool lLoopAgain = false;
				if(aBBList[lMaxBBIndex].Equals(aBBList[aCurrentBB]) && lMaxLengthOnOutside >= 0.001)
				{
					lTempBB = aBBList[aCurrentBB].Clone();
					aBBList[aCurrentBB].union(new PixelPoint(lPointOnBound.x + Convert.ToInt32(Convert.ToDouble(aPointOutside.x - lPointOnBound.x) * lMaxLengthOnOutside),
					                                         lPointOnBound.y + Convert.ToInt32(Convert.ToDouble(aPointOutside.y - lPointOnBound.y) * lMaxLengthOnOutside), aMTZI));
					if(!lTempBB.Equals(aBBList[aCurrentBB]) || !lPointInside.Equals(lPointOnBound))
					{
						lPointInside = lPointOnBound;
						lLoopAgain = true;
					}
				}				
				if(!lLoopAgain && !aBBList[lMaxBBIndex].Equals(aBBList[aCurrentBB]))
				{
					// start using another BB to cover remainder of path
					aCurrentBB = lMaxBBIndex;
					aBBList[aCurrentBB].union(lPointOnBound);
					lPointInside = lPointOnBound;
					lLoopAgain = true;
				}
				if(!lLoopAgain)
				{
					PixelRect lNewBB = new PixelRect(new PixelPoint(lPointOnBound.x, lPointOnBound.y, aMTZI), new PixelPoint(lPointOnBound.x, lPointOnBound.y, aMTZI));
					aBBList.Add(lNewBB);
					aCurrentBB = aBBList.Count; --aCurrentBB;
					lPointInside = lPointOnBound;
					lLoopAgain = true;
				}
			}
		}		
		
		private static void find_intersection(PixelRect aBB, PixelPoint aPointInside, PixelPoint aPointOutside, ref double aLengthAlong)
		{
			// first find intersection with left or right
			aLengthAlong = 1;
			if(aPointOutside.x < aBB.Left)
			{
				double lDeltaX = Convert.ToDouble(aPointOutside.x) - Convert.ToDouble(aPointInside.x);
				if(lDeltaX != 0)
				{ 
					aLengthAlong = (Convert.ToDouble(aBB.Left) - Convert.ToDouble(aPointInside.x)) / lDeltaX;
				}
			}
			else if(aPointOutside.x > aBB.Right)
			{
				double lDeltaX = Convert.ToDouble(aPointOutside.x) - Convert.ToDouble(aPointInside.x);
				if(lDeltaX != 0)
				{ 
					aLengthAlong = (Convert.ToDouble(aBB.Right) - Convert.ToDouble(aPointInside.x)) / lDeltaX;
				}
			}
			// now check if the intersection with left or right was nearer than intersection with top or bottom
			if(aPointOutside.y < aBB.Bottom)
			{
				double lDeltaY = Convert.ToDouble(aPointOutside.y) - Convert.ToDouble(aPointInside.y);
				if(lDeltaY != 0)
				{
					double lLengthAlong = (Convert.ToDouble(aBB.Bottom) - Convert.ToDouble(aPointInside.y)) / lDeltaY;
					if(aLengthAlong > lLengthAlong) 
					{ 
						aLengthAlong = lLengthAlong;
						return;
					}
				}
			}
			else if(aPointOutside.y > aBB.Top) 
			{
				double lDeltaY = Convert.ToDouble(aPointOutside.y) - Convert.ToDouble(aPointInside.y);
				if(lDeltaY != 0)
				{
					double lLengthAlong = (Convert.ToDouble(aBB.Top) - Convert.ToDouble(aPointInside.y)) / lDeltaY;
					if(aLengthAlong > lLengthAlong) { aLengthAlong = lLengthAlong; }
				}
			}			
		}
	}
}
