/*
 * Row type for a user's named icon image, with methods that load a row by id into this instance,
 * save it by name and delete it by id through the Azure icon table. The blocking forms run each
 * table call on the thread pool and wait for it, while LoadFromDbAsync awaits directly. Both
 * loaders leave the instance unchanged when the id is null or no row matches, and they report
 * exceptions in a message box instead of throwing.
 */
namespace OMN2Core.DataObject
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Microsoft.WindowsAzure.MobileServices;
    using Newtonsoft.Json;
    using OMN2.Utils;
    using CALROREX.Azure;
    using System;
    using System.Linq;

    public class IconDb
    {
        private string _id;

        [JsonProperty(PropertyName = "id")]
        public string Id
        {
            get
            {
                // Uses the same lazy scheme as the other rows: user id, name and UTC ticks,
                // lowercased, and fixed once stored.
                if (String.IsNullOrEmpty(_id))
                    Id = String.Format("{0}-{1}-{2}", StaticSettings.UserId, Name, DateTime.UtcNow.Ticks).ToLower();
                return _id;
            }

            set { _id = value; }
        }

        public int UserId { get; set; }

        public string Name { get; set; }

        public byte[] IconBytes { get; set; }

        [Version]
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        public IconDb()
        {
        }
        public IconDb(string aName, string aId)
        {
            _id = aId;
            Name = aName;
        }

        public async Task LoadFromDbAsync(string aId)
        {
            string tId = aId;
            if (tId == null)
                return;

            try
            {
                var tList = await CALROREX.Azure.AzureCloud.IconTable.Where(u => u.Id == tId).ToListAsync();

                IconDb tIconDb = tList.FirstOrDefault();
                if (tIconDb == null)
                    return;

                // Id is taken from the request rather than the fetched row; the two match because
                // the query filtered on it.
                Id = tId;
                Name = tIconDb.Name;
                IconBytes = tIconDb.IconBytes;
            }
            catch (Exception)
            {
                OMN2.Utils.MessageBoxShared.ShowNonAsync(String.Format("Icon failed to load: {0}", tId), "Error");
                return;
            }
        }

        public void LoadFromDb(string aId)
        {
            string tId = aId;
            if (tId == null)
                return;

            try
            {
                List<IconDb> tIcons = null;
				// Task.Run keeps the awaited continuation off the calling thread, which GetResult
				// then blocks until the query finishes.
				Task.Run(async () =>
				{
					tIcons = await CALROREX.Azure.AzureCloud.IconTable.Where(u => u.Id == tId).ToListAsync();
				}).GetAwaiter().GetResult();

                IconDb tIconDb = tIcons.FirstOrDefault();
                if (tIconDb == null)
                    return;

                Id = tId;
                Name = tIconDb.Name;
                IconBytes = tIconDb.IconBytes;
            }
            catch (Exception)
            {
                OMN2.Utils.MessageBoxShared.ShowNonAsync(String.Format("Icon failed to load: {0}", tId), "Error");
                return;
            }
        }

		public string SaveToDb()
		{
			List<string> tList = new List<string>();
            Task.Run(async () =>
            {
                // Collects only the ids of the current user's rows whose name matches ignoring
                // case.
                tList = await CALROREX.Azure.AzureCloud.IconTable.Where(u => u.UserId == StaticSettings.UserId && u.Name.ToLowerInvariant() == Name.ToLowerInvariant()).Select(x => x.Id).ToListAsync();
			}).GetAwaiter().GetResult();

			// With no match, this instance is inserted, and reading Id generates one if it is
			// unset. With a match, the first found id is adopted and that row is updated, so
			// saving the same name twice overwrites the row instead of adding one.
			if(tList == null || (tList.Count == 0))
				Task.Run(async () =>
				{
					await CALROREX.Azure.AzureCloud.IconTable.InsertAsync(this);
				}).GetAwaiter().GetResult();
			else
			{
				Id = tList.FirstOrDefault();
				Task.Run(async () =>
				{
					await CALROREX.Azure.AzureCloud.IconTable.UpdateAsync(this);
				}).GetAwaiter().GetResult();
			}

			return Id;
		}

        public static void DeleteFromDb(string aID)
        {
            string tDeleteTemplateDbId = aID;
            MobileServiceCollection<IconDb, IconDb> tIcons = null;
            Task.Run(async () =>
            {
                // Unlike the loaders, this method does not catch errors from the lookup or the
                // delete, so they reach the caller.
                tIcons = await CALROREX.Azure.AzureCloud.IconTable.Where(u => u.Id == tDeleteTemplateDbId).ToCollectionAsync();
            }).GetAwaiter().GetResult();

            IconDb tIconDb = tIcons.FirstOrDefault();
            // An unknown id does nothing.
            if (tIconDb == null)
                return;

			Task.Run(async () =>
            {
                await CALROREX.Azure.AzureCloud.IconTable.DeleteAsync(tIconDb);
            }).GetAwaiter().GetResult();
        }
    }
}
