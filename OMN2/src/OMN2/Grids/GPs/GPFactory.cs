/*
 * Builds blank point objects of a registered point type, looked up either by exact runtime type or
 * by datum. Each registered type gets a GPFactory<T> whose Build returns a new default instance.
 * The static constructor registers ten types before any lookup can run.
 */
using System;
using System.Collections.Generic;
namespace OMN2.Grids.GPs
{
    public abstract class GPFactory
    {
        public abstract IGP Build();

        /// <summary>
        /// These two maps point at the same factory object for each type, one keyed by Type and one
        /// keyed by the datum that type reports.
        /// </summary>
        private static readonly Dictionary<Type, GPFactory> typeDicts;
        private static readonly Dictionary<GPDatum, GPFactory> typeFromDatumDicts;

        static GPFactory()
        {
            typeDicts = new Dictionary<Type, GPFactory>();
            typeFromDatumDicts = new Dictionary<GPDatum, GPFactory>();

            AddType<GPGrid_Lambert93>();
            AddType<GPGrid_NatGridUK>();
            AddType<GPGrid_OSGB>();
            AddType<GPGrid_OSGBLatLon>();
            AddType<GPGrid_OSI>();
            AddType<GPGrid_OSILatLon>();
            AddType<GPGrid_OSINatGrid>();
            AddType<GPGrid_UTM>();
            AddType<GPGrid_WGS84>();
            AddType<GPGrid_SpherMerc>();
        }

        /// <summary>
        /// Creates a throwaway instance only to read its datum. Dictionary.Add throws on a repeated
        /// type or on a datum already claimed by another type, so each datum must belong to exactly
        /// one type.
        /// </summary>
        public static void AddType<T>() where T : IGP, new()
        {
            T model = new T();
            GPFactory tf = new GPFactory<T>();
            typeDicts.Add(typeof(T), tf);
            typeFromDatumDicts.Add(model.Datum(), tf);
        }

        public static IGP BuildFromDatum(GPDatum datum)
        {
            if (typeFromDatumDicts.ContainsKey(datum))
            {
                return typeFromDatumDicts[datum].Build();
            }
            return null;
        }

        /// <summary>
        /// Matches the exact runtime type, not a base type. Both lookups return null for an
        /// unregistered type or datum.
        /// </summary>
        public static IGP BuildFromGP(IGP model)
        {
            Type t = model.GetType();
            if (typeDicts.ContainsKey(t))
            {
                return typeDicts[t].Build();
            }
            return null;
        }
    }

    public class GPFactory<T> : GPFactory where T : IGP, new()
    {
        public override IGP Build()
        {
            return new T();
        }
    }
}
