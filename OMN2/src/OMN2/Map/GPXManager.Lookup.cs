/*
 * Finds selected items, items by ID, and the collections that hold an ID by walking the static
 * GPXS list of loaded GPX documents. Within each GPX, the search goes through standalone
 * waypoints, routes and their route points, then tracks with their segments and track points.
 * Lookups return the first match in that order, so GPXS order decides ties between documents. Many
 * loops lock a point collection while reading it, but the Routes, Tracks and trkseg lists are read
 * without a lock. RemoveWaypoint changes data and then recomputes statistics and refreshes the
 * statistics and waypoint list views.
 */
using System.Linq;
using System.Collections.Generic;

using Newtonsoft.Json;
using OMN2.Services;
using OMN2.ViewModels;
using OMN2Core;
using OMN2Core.GPX;
using OMN2.Utils;
using OMN2.Map;
using OMN2Core.Utils;



namespace OMN2.Map
{
    public static partial class GPXManager
    {
		/// <summary>
		/// Returns the GPX that owns whatever is selected: the GPX itself, a waypoints node, a
		/// waypoint, a route or route point, or a track, segment or track point. The first GPX in
		/// GPXS with any selected descendant wins, and the method returns null if nothing is
		/// selected.
		/// </summary>
		public static GPX GetSelectedGpx()
		{
			foreach (GPX g1 in GPXS)
			{
				if (g1.IsSelected)
				{
					return g1;
				}

				lock (g1.WaypointsNode)
					 foreach (Waypoints g in g1.WaypointsNode)
					 {
						if (g.IsSelected)
						{
							return g1;
						}
					 }

				lock (g1.Waypoints)
					foreach (Waypoint w in g1.Waypoints)
					{
						if (w.IsSelected)
						{
							return g1;
						}
					}

				foreach (Route r in g1.Routes)
				{
					if (r.IsSelected)
					{
						return g1;
					}

					lock (r.RoutePoints)
						foreach (Waypoint w in r.RoutePoints)
						{
							if (w.IsSelected)
							{
								return g1;
							}
						}
				}

				foreach (Track t in g1.Tracks)
				{
					if (t.IsSelected)
					{
						return g1;
					}

					foreach (trkseg s in t.trkseg)
					{
						if (s.IsSelected)
						{
							return g1;
						}

						lock (s.TrackPoints)
						foreach (Waypoint w in s.TrackPoints)
						{
							if (w.IsSelected)
							{
								return g1;
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the selected node itself rather than its owning GPX, but only checks GPX,
		/// waypoints nodes, routes, tracks and segments. A selected individual point is not found,
		/// and no locks are taken here.
		/// </summary>
		public static TreeViewItemBase SelectedTreeViewItem()
		{
			foreach (GPX g1 in GPXS)
			{
				if (g1.IsSelected)
				{
					return g1;
				}

				foreach (Waypoints g in g1.WaypointsNode)
				{
					if (g.IsSelected)
					{
						return g;
					}
				}

				foreach (Route r in g1.Routes)
				{
					if (r.IsSelected)
					{
						return r;
					}
				}

				foreach (Track t in g1.Tracks)
				{
					if (t.IsSelected)
					{
						return t;
					}

					foreach (trkseg s in t.trkseg)
					{
						if (s.IsSelected)
						{
							return s;
						}
					}
				}
			}
			return null;
		}

		public static GPX GetSelectedOrNewGPX()
		{
			// When nothing is selected, a GPX named "My Routes" is created through NewGPX instead
			// of returning null.
			return GetSelectedGpx () ?? NewGPX (false,"","My Routes");
		}

		public static GPX GetGpx(string aName)
		{
			// Matches on name, so with duplicate names the earliest entry in GPXS is returned.
			return GPXS.FirstOrDefault(x => x.name == aName);
		}

		public static ID GetGpxID(string aFileName)
		{
			// The null-conditional yields a null ID when no GPX has that file name.
			return GPXS.FirstOrDefault(x => x.FileName == aFileName)?.Id;
		}

		/// <summary>
		/// Reports which kind of point collection holds the ID: standalone waypoints, route points
		/// or track points. Only points are compared, so the ID of a GPX, route, track or segment
		/// falls through to Root, as does an unknown ID.
		/// </summary>
		public static TreeNodeType GetTreeNodeType(ID aId)
		{
			foreach (GPX g in GPXS)
			{
				lock (g.Waypoints)
					foreach (Waypoint w in g.Waypoints)
					{
						if (w.Id == aId)
						{
							return TreeNodeType.Waypoints;
						}
					}

				foreach (Route r in g.Routes)
				{
					lock (r.RoutePoints)
						foreach (Waypoint w in r.RoutePoints)
						{
							if (w.Id == aId)
							{
								return TreeNodeType.Route;
							}
						}
				}
					
				foreach (Track t in g.Tracks)
				{
					foreach (trkseg s in t.trkseg)
					{
						lock (s.TrackPoints)
							foreach (Waypoint w in s.TrackPoints)
							{
								if (w.Id == aId)
								{
									return TreeNodeType.TrackSeg;
								}
							}
					}
				}
			}
			return TreeNodeType.Root;
		}

		/// <summary>
		/// Returns the first selected segment across all GPX documents and tracks, or null if none
		/// is selected.
		/// </summary>
		public static trkseg GetSelectedTrkSeg()
		{
			foreach (GPX g in GPXS)
			{
				foreach (Track t in g.Tracks)
				{
					foreach (trkseg s in t.trkseg)
					{
						if (s.IsSelected)
						{
							return s;
						}
					}
				}
			}
			return null;
		}
		public static Route GetSelectedRoute()
		{
			foreach (GPX g in GPXS)
			{
				// Builds a list of all selected routes in this GPX but returns only the first.
				List<Route> result = g.Routes.Where(x => x.IsSelected).ToList();

				if (result.Any())
				{
					return result.FirstOrDefault();
				}
			}
			return null;
		}
		public static GPX GetGpx(ID Id)
		{
			return GPXS.FirstOrDefault(x => x.Id == Id);
		}

		public static Route GetRoute(ID Id)
		{
			// A null ID returns null before any collection is scanned.
			if (Id == null) 
			{
				return null;
			}

			foreach (GPX g in GPXS)
			{
				List<Route> result = g.Routes.Where(x => x.Id == Id).ToList();

				if (result.Any())
				{
					return result.FirstOrDefault();
				}
			}
			return null;
		}
		public static Route GetRouteContainsWaypointId(ID Id)
		{
			foreach (GPX g in GPXS)
			{
				foreach (Route r in g.Routes)
				{
						// The lock covers the whole Where/Any check on this route's points.
						lock (r.RoutePoints)
						if (r.RoutePoints.Where(x => x.Id == Id).Any())
						{
							return r;
						}
				}
			}
			return null;
		}
		public static Track GetTrack(ID Id)
		{
			foreach (GPX g in GPXS)
			{
				List<Track> result = g.Tracks.Where(x => x.Id == Id).ToList();

				if (result.Any())
				{
					return result.FirstOrDefault();
				}
			}
			return null;
		}

		public static trkseg GetTrackSeg(ID Id)
		{
			foreach (GPX g in GPXS)
			{
				foreach (Track t in g.Tracks)
				{
					List<trkseg> result = t.trkseg.Where(x => x.Id == Id).ToList();

					if (result.Any())
					{
						return result.FirstOrDefault();
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Maps a segment ID to the track that contains it.
		/// </summary>
		public static Track GetTrackFromTrackSeg(ID Id)
		{
			foreach (GPX g in GPXS)
			{
				foreach (Track t in g.Tracks)
				{
					if (t.trkseg.Where(x => x.Id == Id).ToList().Any())
					{
						return t;
					}
				}
			}
			return null;
		}

		public static void RemoveWaypoint(ID aId)
		{
			foreach (GPX g in GPXS) 
			{
				// Matches are collected first and removed afterwards, because removing items from
				// a collection while a foreach enumerates it throws.
				DirtyCollection<Waypoint> toRemove = new DirtyCollection<Waypoint>();

				bool remove = false;
				lock (g.Waypoints)
				foreach (Waypoint w in g.Waypoints.Where(x => x.Id == aId))
				{
					toRemove.Add (w);
					remove = true;
				}

				foreach (Waypoint w in toRemove)
				{
					g.Waypoints.Remove(w);
				}
				// Cleared so the route pass does not try to remove the standalone waypoints again.
				toRemove.Clear();

				if (remove) 
				{
					StaticData.SetClear();	
				}

				foreach (Route r in g.Routes)
				{
					lock (r.RoutePoints) {
						foreach (Waypoint w in r.RoutePoints.Where(x => x.Id == aId))
						{
							toRemove.Add (w);
							// For each match, nulls the cached _totalDistance on the route's last
							// point.
							r.RoutePoints.Last ()._totalDistance = null;
						}
					}
					foreach (Waypoint w in toRemove)
					{
						r.RoutePoints.Remove(w);
					}

					if (toRemove.Any())
					{
						r.StatsReset ();

						// First() throws on an empty sequence, so a route whose only point was
						// removed skips the reset.
						if (r.RoutePoints.Count > 0) {
							r.RoutePoints.First ().ResetStatsAfterUpdate ();
						}

						StaticData.SetClear();	
					}
				}
				toRemove.Clear();

				foreach (Track t in g.Tracks)
				{
					foreach (trkseg s in t.trkseg) 
					{
						// Unlike the route pass, track points are removed while the lock is still
						// held.
						lock(s.TrackPoints){
							foreach (Waypoint w in s.TrackPoints.Where(x => x.Id == aId))
							{
								toRemove.Add (w);
								s.TrackPoints.Last ()._totalDistance = null;
							}

							foreach (Waypoint w in toRemove) 
							{
								s.TrackPoints.Remove (w);
							}
						}

						if (toRemove.Any())
						{
							s.StatsReset ();
							StaticData.SetClear ();	
						}
					}
				}

				// Every GPX gets its stats recomputed and the statistics view refreshed, whether
				// or not anything was removed from it.
				g.CalculateStats();
				
				ServiceLocator.Instance.GetService<StatisticsViewModel>().Refresh(true);
			}
			// The waypoint list view is rebuilt once, after all documents are processed.
			SelectWaypointsForListView ();
		}

		public static GPX GetGpxFromId(ID aId)
		{
			foreach (GPX g in GPXS) 
			{
				// Also matches a GPX whose Id.Id is the negation of the given one. For example, a
				// given Id.Id of -5 matches a GPX with Id.Id 5.
				if (g.Id == aId || g.Id.Id == -aId.Id)
				{
					return g;
				}

				lock (g.Waypoints) {
					// ToList copies the points under the lock, so the filter runs on a snapshot.
					if(g.Waypoints.ToList().Where(x => x.Id == aId).ToList().Any())
					{
						return g;
					}
				}

				if(g.Routes.ToList().Where(x => x.Id == aId).ToList().Any())
				{
					return g;
				}

				foreach (Route r in g.Routes) 
				{
					lock (r.RoutePoints) {
						if(r.RoutePoints.ToList().Where(x => x.Id == aId).ToList().Any())
						{
							return g;
						}
					}
				}

				if(g.Tracks.ToList().Where(x => x.Id == aId).ToList().Any())
				{
					return g;
				}
					
				foreach (Track t in g.Tracks) 
				{
					if(t.trkseg.ToList().Where(x => x.Id == aId).ToList().Any())
					{
						return g;
					}

					foreach (trkseg ts in t.trkseg) 
					{
						
						lock (ts.TrackPoints) {
							if(ts.TrackPoints.ToList().Where(x => x.Id == aId).ToList().Any())
							{
								return g;
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the standalone Waypoints collection of the GPX that contains the ID, at whatever
		/// level the ID sits. Route points are not searched, so a route point's ID gives null here.
		/// </summary>
		public static DirtyCollection<Waypoint> GetWaypointsCollection(ID aId)
		{
			foreach (GPX g in GPXS) 
			{
				// Same negated-ID match as in GetGpxFromId, with the operands in the other order.
				if (-g.Id.Id == aId.Id || g.Id == aId)
				{
					return g.Waypoints;
				}

				lock (g.Waypoints) {
					if(g.Waypoints.ToList().Where(x => x.Id == aId).ToList().Any())
					{
						return g.Waypoints;
					}
				}

				if(g.Routes.ToList().Where(x => x.Id == aId).ToList().Any())
				{
					return g.Waypoints;
				}

				if(g.Tracks.ToList().Where(x => x.Id == aId).ToList().Any())
				{
					return g.Waypoints;
				}

				foreach (Track t in g.Tracks) 
				{
					if(t.trkseg.ToList().Where(x => x.Id == aId).ToList().Any())
					{
						return g.Waypoints;
					}

					foreach (trkseg ts in t.trkseg) 
					{
						lock (ts.TrackPoints) {
							if(ts.TrackPoints.ToList().Where(x => x.Id == aId).ToList().Any())
							{
								return g.Waypoints;
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the ID of the route or segment whose points include the given ID. IDs not found
		/// in any route or segment, standalone waypoints included, give new ID(0) rather than null.
		/// </summary>
		public static ID GetParentCollectionId(ID aId)
		{
			foreach (GPX g in GPXS) 
			{
				foreach (Route r in g.Routes) 
				{
					lock (r.RoutePoints) {
						if (r.RoutePoints.Any(routePoint => routePoint.Id == aId))
							return r.Id;
					}
				}

				foreach (Track t in g.Tracks) 
				{
					foreach (trkseg ts in t.trkseg) 
					{
						lock (ts.TrackPoints) {
						if (ts.TrackPoints.Any (trackPoint => trackPoint.Id == aId))
							return ts.Id;
						}
					}
				}
			}
			return new ID(0);
		}

		/// <summary>
		/// Returns the Routes collection of the GPX that contains the ID. aAbove is set to true for
		/// the GPX or one of its standalone waypoints and to false for a track, segment or track
		/// point. For a route ID, aAbove is left as the caller passed it. Route points are not
		/// searched, so their IDs give null.
		/// </summary>
		public static DirtyCollection<Route> GetRoutesCollection(ID aId, ref bool aAbove)
		{
			foreach (GPX g in GPXS) 
			{
				if (g.Id == aId)
				{
					aAbove = true;
					return g.Routes;
				}
				if(g.Waypoints.ToList().Where(x => x.Id == aId).ToList().Any())
				{
					aAbove = true;
					return g.Routes;
				}

				if(g.Routes.ToList().Where(x => x.Id == aId).ToList().Any())
				{
					return g.Routes;
				}

				if(g.Tracks.ToList().Where(x => x.Id == aId).ToList().Any())
				{
					aAbove = false;
					return g.Routes;
				}

				foreach (Track t in g.Tracks) 
				{
					if(t.trkseg.ToList().Where(x => x.Id == aId).ToList().Any())
					{
						aAbove = false;
						return g.Routes;
					}

					foreach (trkseg ts in t.trkseg) 
					{
						lock (ts.TrackPoints) {
							
							if(ts.TrackPoints.ToList().Where(x => x.Id == aId).ToList().Any())
							{
								aAbove = false;
								return g.Routes;
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Same search as GetRoutesCollection, but returns Tracks. aAbove is set to true for the
		/// GPX, a waypoint or a route, and left unchanged for a track, segment or track point.
		/// </summary>
		public static DirtyCollection<Track> GetTracksCollection(ID aId, ref bool aAbove)
		{
			foreach (GPX g in GPXS) 
			{
				if (g.Id == aId)
				{
					aAbove = true;
					return g.Tracks;
				}
				if(g.Waypoints.ToList().Where(x => x.Id == aId).ToList().Any())
				{
					aAbove = true;
					return g.Tracks;
				}

				if(g.Routes.ToList().Where(x => x.Id == aId).ToList().Any())
				{
					aAbove = true;
					return g.Tracks;
				}

				if(g.Tracks.ToList().Where(x => x.Id == aId).ToList().Any())
				{
					return g.Tracks;
				}

				foreach (Track t in g.Tracks) 
				{
					if(t.trkseg.ToList().Where(x => x.Id == aId).ToList().Any())
					{
						return g.Tracks;
					}

					foreach (trkseg ts in t.trkseg) 
					{
						lock (ts.TrackPoints) {

							if(ts.TrackPoints.ToList().Where(x => x.Id == aId).ToList().Any())
							{
								return g.Tracks;
							}
						}
					}
				}
			}
			return null;
		}
	}
}
