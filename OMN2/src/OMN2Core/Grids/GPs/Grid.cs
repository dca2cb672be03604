/*
 * Works out grid lines and labels for a map view rectangle, and names the lettered grid squares it
 * covers. GetGrid snaps the bottom-left corner down and the top-right corner up to the grid
 * spacing. It then walks both axes, adding each line's two end points to tRes and a label point
 * with easting or northing text to the per-axis lists. GetGridText compares Letters for the four
 * corners.
 */
namespace OMN2Core.Grids.GPs
{
    using System;
    using System.Collections.Generic;
    using OMN2.Grids;
    using OMN2.Grids.GPs;

    static class Grid
    {
        public static void GetGrid(PixelRect aRect, GD aGridSize, out List<PixelPoint> tRes, out List<Tuple<PixelPoint, string>> tPointsListX, out List<Tuple<PixelPoint, string>> tPointsListY)
        {
            tRes = new List<PixelPoint>();
            tPointsListX = new List<Tuple<PixelPoint, string>>();
            tPointsListY = new List<Tuple<PixelPoint, string>>();

            // A zoom id of zero or less leaves all three lists empty.
            if (aRect._MapTypeZoomID > 0)
            {
                var tZoom = OMN2.Map.MapTypes.Scale(aRect._MapTypeZoomID);

                // Spacing shrinks with the scale number: above 100000 it is 10000, from 50001 to
                // 100000 it is 5000, and at 50000 or less it is 1000.
                int tSize = 10000;

                if (tZoom <= 100000)
                    tSize = 5000;

                if (tZoom <= 50000)
                    tSize = 1000;
                
                var tDatum = (GPDatum)OMN2.Map.MapTypes.MapDatum(aRect._MapTypeZoomID);
                var tCentre = new GP(aRect.Centre());

                tCentre.xValue = tCentre.xValue - (tCentre.xValue % tSize);
                tCentre.yValue = tCentre.yValue - (tCentre.yValue % tSize);

                // Subtracting the remainder rounds down to a multiple of the spacing; for example,
                // with spacing 1000 a start x of 123456 becomes 123000.
                var tStartX = new GP(aRect.BL).xValue;
                var tXValue = tStartX - (tStartX % tSize);
                var tStartY = new GP(aRect.BL).yValue;
                var tYValue = tStartY - (tStartY % tSize);
                var tEndX = new GP(aRect.TR).xValue;
                // The end is rounded down and then one spacing is added, so a right edge of 125300
                // gives 126000 and the lines extend past the rectangle.
                var tEndXValue = tEndX - (tEndX % tSize) + tSize;
                var tEndY = new GP(aRect.TR).yValue;
                var tEndYValue = tEndY - (tEndY % tSize) + tSize;

                // With those values, x runs 123000, 124000, 125000 and 126000, and each step adds
                // a bottom and a top end point, so tRes holds pairs.
                for (var i = tXValue; i <= tEndXValue; i += tSize) //Upright
                {
                    tRes.Add(new PixelPoint(new GP(tDatum, i, tYValue), aRect._MapTypeZoomID));
                    tRes.Add(new PixelPoint(new GP(tDatum, i, tEndYValue), aRect._MapTypeZoomID));

                    // Labels use the unrounded bottom edge, while line ends use the rounded
                    // values.
                    var tGp = new GP(tDatum, i, tStartY);
                    var tPt = new PixelPoint(tGp, aRect._MapTypeZoomID);
                    // NatGridUK converts to OSGB, OSGB stays as it is, and any other datum
                    // converts to UTM before the text is taken.
                    if (tGp.Datum() == GPDatum.NatGridUK)
                    {
                        tGp.ConvertTo(GPDatum.OSGB);
                    }
                    else if (tGp.Datum() != GPDatum.OSGB)
                    {
                        tGp.ConvertTo(GPDatum.UTM);
                    }
                    tPointsListX.Add(new Tuple<PixelPoint, string>(tPt, tGp.Easting(false)));
                }

                for(var i = tYValue; i <= tEndYValue; i += tSize) //Across
                {
                    tRes.Add(new PixelPoint(new GP(tDatum, tXValue, i), aRect._MapTypeZoomID));
                    tRes.Add(new PixelPoint(new GP(tDatum, tEndXValue, i), aRect._MapTypeZoomID));

                    var tGp = new GP(tDatum, tEndX, i);
                    var tPt = new PixelPoint(tGp, aRect._MapTypeZoomID);
                    if (tGp.Datum() == GPDatum.NatGridUK)
                    {
                        tGp.ConvertTo(GPDatum.OSGB);
                    }
                    else if (tGp.Datum() != GPDatum.OSGB)
                    {
                        tGp.ConvertTo(GPDatum.UTM);
                    }
                    tPointsListY.Add(new Tuple<PixelPoint, string>(tPt, tGp.Northing(false)));
                }
            }
        }

        public static string GetGridText(PixelRect aRect)
        {
            var tDatum = OMN2.Map.MapTypes.MapDatum(aRect._MapTypeZoomID);
            // Only a map datum code of 1 gets a description; any other code returns an empty
            // string.
            if (tDatum == 1)
            {
                var tBL = Letters(aRect.BL);
                var tBR = Letters(aRect.BR);
                var tTL = Letters(aRect.TL);
                var tTR = Letters(aRect.TR);

                // The checks run from fewest squares to most. For example, BL=BR="AB" and
                // TL=TR="CD" fail this test and return "Grid squares T:CD B:AB".
                if (tBL == tBR && tBL == tTL && tBL == tTR)
                {
                    return String.Format("Grid Square {0}", tBL);
                }
                if (tBL == tBR && tTL == tTR)
                {
                    return String.Format("Grid squares T:{0} B:{1}", tTL, tBL);
                }
                if (tBL == tTL && tBR == tTR)
                {
                    return String.Format("Grid squares L:{0} R:{1}", tBL, tBR);
                }
                else
                {
                    return String.Format("Grid squares TL:{0} TR:{1} BL:{2} BR:{3}", tTL, tTR, tBL, tBR);
                }
            }

            return "";
        }

        private static string Letters(PixelPoint aPixelPoint)
        {
            var tResult = new GP(aPixelPoint);
            tResult.ConvertTo(GPDatum.OSGB);
            // After conversion to OSGB, the first two characters of the corner's text form serve
            // as its square letters.
            return tResult.ToStringNoConversion().Substring(0, 2);
        }
    }
}
