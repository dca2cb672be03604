/*
 * Keeps one shared list of travel-time profiles, each a name with ascent, descent and speed
 * values, and tracks which profile is selected by its name. Load fills the list once, either from
 * the cloud table rows for the current user or with five built-in defaults, and then picks the
 * selection from the saved setting. Changing the selection writes the name back to settings and
 * resets GPX statistics. The create, delete and save methods all work on the same collection.
 */
using Newtonsoft.Json;
using OMN2;
using OMN2.Map;
using OMN2.Utils;
using OMN2Core.DataObject;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace BRATAVIA.Shared.ViewModels
{
	public static class EstimatedTimeViewModel
	{
		/// <summary>
		/// Only the name is stored, and the getter looks it up again on every read.
		/// </summary>
		private static string _selectedEstimatedTimeProfile;

		public static EstimatedTime SelectedEstimatedTimeProfile { 
			get { return GetEstimatedTime(_selectedEstimatedTimeProfile); }
			set { 
				_selectedEstimatedTimeProfile = value?.Name; 
				// A null profile or one with an empty name stores "" in the settings.
				StaticSettings.SelectedEstimatedTimeProfile = string.IsNullOrEmpty(value?.Name) ? "" :  _selectedEstimatedTimeProfile;
				GPXManager.ResetAllStats();
			}
		}

		/// <summary>
		/// Needs EstimatedTimes to hold at least one item, because the fallbacks index [0].
		/// </summary>
		private static void SetSelectedEstimatedTimeProfile()
		{
			if (string.IsNullOrEmpty(StaticSettings.SelectedEstimatedTimeProfile))
			{
				_selectedEstimatedTimeProfile = EstimatedTimes[0].Name;
				return;
			}

			EstimatedTime est = GetEstimatedTime(StaticSettings.SelectedEstimatedTimeProfile);

			if (est == null)
			{
				_selectedEstimatedTimeProfile = EstimatedTimes[0].Name;
				return;
			}

			_selectedEstimatedTimeProfile = est.Name;
		}

		public static ObservableCollection<EstimatedTime> EstimatedTimes = new ObservableCollection<EstimatedTime>();

		/// <summary>
		/// Matching ignores case, so "walking" finds "Walking". An unknown name returns the first
		/// profile instead of null. Null comes back only when the list is empty.
		/// </summary>
		public static EstimatedTime GetEstimatedTime(string aName)
		{
			if (EstimatedTimes.Count < 1)
			{
				return null;
			}

			foreach (EstimatedTime est in EstimatedTimes)
			{
				if (String.Compare(est.Name, aName, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return est;
				}
			}

			return EstimatedTimes[0];
		}

		public static void Clear()
		{
			EstimatedTimes.Clear();
		}

		public static async Task Load()
		{
			// Runs only while the list is empty, so call Clear before reloading.
			if (EstimatedTimeViewModel.EstimatedTimes.Count < 1)
			{
				try
				{
					List<string> estIds = new List<string>();

					// If the id query fails, the error is logged and estIds stays empty, so Load
					// falls through to the defaults.
					try
					{
						estIds = await CALROREX.Azure.AzureCloud.EstimatedTimeTable
							.Where(u => (long)u.UserId == StaticSettings.UserId)
							.Select(x => x.Id)
							.ToListAsync();
					}
					catch (Exception ex)
					{
						System.Console.WriteLine(ex);
					}

					if (estIds.Count == 0)
					{
						DefaultValues(EstimatedTimes);
					}
					else
					{
						foreach (string id in estIds)
						{
							// Fetches each id with its own blocking query. Ids that fail to load
							// come back as null and are skipped.
							EstimatedTime est = GetEstimatedTimeFromDb(id);

							if (est != null && !EstimatedTimes.Contains(est))
							{
								EstimatedTimes.Add(est);
							}
						}
					}

					SetSelectedEstimatedTimeProfile();
				} catch (Exception ex)
				{
					System.Console.WriteLine(ex);
					// Rethrows after logging, so callers still see the failure.
					throw;
				}
			}
		}

		private static void DefaultValues(ObservableCollection<EstimatedTime> tEstimatedTimes)
		{
			// Clearing first means the defaults replace the whole list instead of being added to
			// it.
			tEstimatedTimes.Clear();
			tEstimatedTimes.Add(new EstimatedTime() { Name = "Walking", Ascent = 600, Descent = 0, Speed = 5 });
			tEstimatedTimes.Add(new EstimatedTime() { Name = "Running", Ascent = 600, Descent = 0, Speed = 10 });
			tEstimatedTimes.Add(new EstimatedTime() { Name = "Cycling", Ascent = 600, Descent = -200, Speed = 15 });
			tEstimatedTimes.Add(new EstimatedTime() { Name = "City Driving", Ascent = 0, Descent = 0, Speed = 20 });
			tEstimatedTimes.Add(new EstimatedTime() { Name = "Motorway Driving", Ascent = 0, Descent = 0, Speed = 60 });
		}

		public static void Save()
		{
			foreach (EstimatedTime est in EstimatedTimeViewModel.EstimatedTimes)
            {
				est.SaveToDb();
            }
		}

		public static EstimatedTime GetEstimatedTimeFromDb(string aId)
		{
			try
			{
				// Blocks the calling thread until the query finishes. Any exception shows an error
				// dialog and the method returns null.
				var tStyles =  Task.Run(async () => { return await CALROREX.Azure.AzureCloud.EstimatedTimeTable.Where(u => u.Id == aId).ToCollectionAsync(0); }).GetAwaiter().GetResult();

				var styleDb = tStyles?.FirstOrDefault();

				if (styleDb == null) return null;

				// Dirty is set to false because the new object matches the stored row.
				return new EstimatedTime { Name = styleDb.Name, Descent = styleDb.Descent, Ascent = styleDb.Ascent, Speed = styleDb.Speed, Dirty = false };
			} catch (Exception)
			{
				MessageBoxShared.ShowNonAsync("EstimatedTime failed to load.", "Error");
			}
			return null;
		}

		public static async Task DeleteEsimatedTimeProfile()
		{
			bool res = await MessageBoxShared.ShowQuestionAsync(string.Format("Are you sure you wish to delete profile: {0}? ", SelectedEstimatedTimeProfile.Name), "Delete Estimated Time Profile ?");

			if (!res) return;

			EstimatedTime est = SelectedEstimatedTimeProfile;

			int i = EstimatedTimes.IndexOf(SelectedEstimatedTimeProfile);

			// If the sole profile is deleted, it is removed from the database and the list is
			// refilled with the defaults.
			if (i == 0 && EstimatedTimes.Count == 1)
			{
				est.DeleteFromDb();
				DefaultValues(EstimatedTimes);
				return;
			} else if (i == 0)
			{
				SelectedEstimatedTimeProfile = EstimatedTimes[1];
			} else
			{
				SelectedEstimatedTimeProfile = EstimatedTimes[0];
			}
			// For [A,B,C] with A deleted, profName is "A". After A is removed the lookup misses
			// and falls back to B, the new first entry. With C deleted, the selection goes to A.
			string profName = EstimatedTimes[0].Name;

			EstimatedTimes.Remove(est);
			est.DeleteFromDb();

			SelectedEstimatedTimeProfile = GetEstimatedTime(profName);
		}

		public static async Task NewEstimatedTimeProfile()
		{
			string res = await MessageBoxShared.ShowInputAsync("Please input the name for your Estimated Time Profile.", "New Estimated Time Profile", "");

			if (!string.IsNullOrEmpty(res))
			{
				bool found = false;

				foreach (EstimatedTime est in EstimatedTimeViewModel.EstimatedTimes)
				{
					// The duplicate check ignores case, so "walking" clashes with "Walking".
					if (string.Compare(est.Name, res, StringComparison.OrdinalIgnoreCase) == 0)
					{
						found = true;
					}
				}

				if (!found)
				{
					// The new profile exists only in memory until Save writes it.
					EstimatedTimeViewModel.EstimatedTimes.Add(new EstimatedTime() { Name = res, Ascent = 600, Descent = 0, Speed = 5 });
					SelectedEstimatedTimeProfile = GetEstimatedTime(res);
					return;
				}
			}
			// Reached when the input is empty or the name already exists.
			await MessageBoxShared.ShowAsync("Please try again with a different name.", "Estimated Time Profile not created.");
		}
	}
}
