using System;
using OMN2.Map;
using OMN2.Grids.GPs;
using OMN2.Grids.Height;

namespace OMN2Core.Grids.Height
{
	public static class HeightStats
    {
    	// ignore gap and overlap for now.
		public static double? SampledDistance3D(Waypoint gp, Waypoint gp2, ref double? oMinHeight, ref double? oMaxHeight, ref double? oTotalAscend, ref double? aTotalDescend)
		{
			if (gp == null || gp2 == null) return null;		
			double g1a1rad = 0, g1az1rad = 0;
			double dist3d = Vincenty.vincentyFormula(gp.wgs84.yValue, gp.wgs84.xValue, gp2.wgs84.yValue, gp2.wgs84.xValue, ref g1a1rad, ref g1az1rad);			
			double osupascend = 0;
			double osdownascend = 0;
			int oSampNumber = Math.Min(Convert.ToInt32(dist3d / 25.0), 2000);			
			
			if(dist3d < 25.0 || oSampNumber < 2) 
			{	// dist3d is less than 25m - not enough to get descent and ascent so just use this simple formula... any sample points wouldn't have different heights.
				// sqrt((x1-x2)^2 + (y1-y2)^2 + (z1-z2)^2)
				double? h1opt = HeightsAccesor.GetHeight(gp);
				if (!h1opt.HasValue) return null;
				double oh1 = h1opt.Value;
				double? h2opt = HeightsAccesor.GetHeight(gp2); 
				if (!h2opt.HasValue) return null;
				double oh2 = h2opt.Value;
				
				if (double.IsNegativeInfinity(oh2) || double.IsNegativeInfinity(oh1))
				{
					return dist3d;
				}
				double dist3d2 = Math.Pow(dist3d, 2);
				double delVheight2 = Math.Pow(Math.Abs(oh2 - oh1), 2);
				
				oMinHeight = Math.Min(oh1, oh2);
				oMaxHeight = Math.Max(oh1, oh2);			
				if(oh2 > oh1)
				{
					osupascend = oh2 - oh1;
				}
				if(oh2 < oh1)
				{
					osdownascend = oh1 - oh2;
				}			
				oTotalAscend = osupascend;
				aTotalDescend = osdownascend;
				if (Math.Abs(oh2 - oh1) < 0.0001)
					return 0.0001;
				else
					return Math.Sqrt(dist3d2 + delVheight2);
			}
			
			double distanceOfSample = dist3d/oSampNumber;
			double? lH1 = HeightsAccesor.GetHeight(gp);

			if (lH1 == null) return null;
			double lastHeight = (double)lH1;
			double runningDist = 0;

			oMinHeight = oMaxHeight = lastHeight;
			GP runningPoint = new GP(gp.wgs84);
			for (int i = 0; i < oSampNumber; ++i) 
			{
				GP tmp = Vincenty.destinationPointByVincenty(runningPoint.yValue, runningPoint.xValue, g1az1rad, distanceOfSample);
				double? nullH = HeightsAccesor.GetHeight(tmp);
				// if null then just use the previous one
				double tmpH = (nullH == null) ? Double.NegativeInfinity : (double)nullH;
				
				oMinHeight = Math.Min((double)oMinHeight, tmpH);
				oMaxHeight = Math.Max((double)oMaxHeight, tmpH);

				runningPoint = tmp;

				double thissample = distanceOfSample;
				if ((lastHeight != Double.NegativeInfinity) && (tmpH != Double.NegativeInfinity))
				{
					double dist3dw = Math.Pow(distanceOfSample, 2);
					double delVheight2 = Math.Pow(Math.Abs(lastHeight - tmpH), 2);
					thissample = Math.Sqrt(dist3dw + delVheight2);
				}
				runningDist += thissample;

				if (lastHeight != Double.NegativeInfinity)
				{ // Only consider ascents if we have info for BOTH heights
					if (tmpH == Double.NegativeInfinity) tmpH = lastHeight;
					if (tmpH > lastHeight) osupascend += tmpH - lastHeight;
					if (tmpH < lastHeight) osdownascend += lastHeight - tmpH;
				}
				lastHeight = tmpH;
			}
			
			oTotalAscend = osupascend;
			aTotalDescend = osdownascend;

			return runningDist;
		}    	
    }
}
