/*
 * The 3D distance between two grid points, the grid-point counterpart of
 * HeightStats.SampledDistance3D: the line is walked on WGS84 in steps of about 25 m (at most 2000),
 * and each step is lengthened by the height change the height packages give along it. Where a
 * height is unknown the step counts flat.
 */
using System;
using OMN2.Grids.GPs;
using OMN2Core.Grids;

namespace OMN2.Grids.Height
{
    public static class HeightIOCHelper
    {
        public static double SampledDistance3DIOC(GP aFrom, GP aTo)
        {
            GP lPoint = (GP)aFrom.Clone();
            lPoint.ConvertTo(GPDatum.WGS84);
            GP lTo = (GP)aTo.Clone();
            lTo.ConvertTo(GPDatum.WGS84);

            double lBearing = 0, lFinalBearing = 0;
            double lDistance = Vincenty.vincentyFormula(lPoint.yValue, lPoint.xValue, lTo.yValue, lTo.xValue, ref lBearing, ref lFinalBearing);
            int lSteps = Math.Max(1, Math.Min(Convert.ToInt32(lDistance / 25.0), 2000));
            double lStep = lDistance / lSteps;

            double? lLastHeight = HeightsAccesor.GetHeight(lPoint);
            double lTotal = 0;
            for (int i = 0; i < lSteps; i++)
            {
                lPoint = Vincenty.destinationPointByVincenty(lPoint.yValue, lPoint.xValue, lBearing, lStep);
                double? lHeight = HeightsAccesor.GetHeight(lPoint);
                lTotal += lLastHeight.HasValue && lHeight.HasValue ? Math.Sqrt(lStep * lStep + Math.Pow(lHeight.Value - lLastHeight.Value, 2)) : lStep;
                lLastHeight = lHeight ?? lLastHeight;
            }
            return lTotal;
        }
    }
}
