/*
 * Holds one named speed, ascent and descent profile for the current user and keeps it in step with
 * a remote Azure Mobile Services table. The setters mark the object as dirty only when a value
 * really changes. SaveToDb uses that flag to skip unchanged profiles. It then looks up an existing
 * row by user and name to choose between an update and an insert, and clears the flag afterwards.
 * DeleteFromDb removes the first matching row, and every remote call blocks the caller until it
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OMN2;
using OMN2.Utils;
using OMN2Core.DataObject;
using CALROREX.Azure;

namespace BRATAVIA.Shared.ViewModels
{
    public class EstimatedTime
    {
        /// <summary>
        /// Set by any setter that changes a value and cleared only by a completed SaveToDb, so a
        /// new object is not saved until one of its properties is set.
        /// </summary>
        public bool Dirty { set; get; } = false;
        public string Id { set; get; }

        private string _name;
        public string Name
        { 
            set 
            {
                // The comparison ignores case, so renaming "Hike" to "hike" leaves the name and
                // Dirty unchanged.
                if (string.Compare(_name, value, StringComparison.OrdinalIgnoreCase) == 0) return;

                Dirty = true;
                _name = value;
            }

            get { return _name; } 
        }

        private double _speed;
        public double Speed 
        { 
            set
            {
                // Differences below 0.0001 count as no change: setting 5.00005 over 5.0 is
                // ignored. Ascent and Descent use the same rule.
                if (Math.Abs(_speed - value) < 0.0001) return;

                Dirty = true;
                _speed = value;
            }
            
            get { return _speed; } 
        }

        private double _ascent;
        public double Ascent 
        { 
            set
            {
                if (Math.Abs(_ascent - value) < 0.0001) return;

                Dirty = true;
                _ascent = value;
            }

            get { return _ascent; } 
        }

        private double _descent;
        public double Descent { 
            set
            {
                if (Math.Abs(_descent - value) < 0.0001) return;

                Dirty = true;
                _descent = value;
            }
            get { return _descent; }
        }

        public void SaveToDb()
        {
            if (!Dirty) return;

            var tEstimatedTimeProfile = new EstimatedTimeDb
            {
                UserId = (int)StaticSettings.UserId,
                Name = Name,
                Speed = Speed,
                Ascent =  Ascent,
                Descent = Descent
            };

            List<string> tList = new List<string>();
                
            // The query runs on a pool thread and the caller waits for its result, so SaveToDb
            // returns only after the remote work is done.
            Task.Run(async () =>
            {
                // Rows match on user id and on name compared without case, the same rule the Name
                // setter uses, and only their Ids are fetched.
                tList = await AzureCloud.EstimatedTimeTable
                    .Where(u => u.UserId == StaticSettings.UserId && u.Name.ToLowerInvariant() == Name.ToLowerInvariant())
                    .Select(x => x.Id)
                    .ToListAsync();
            }).GetAwaiter().GetResult();

            if (tList != null && tList.Count != 0)
            {
                // Copying the first match's Id makes the update replace that row instead of adding
                // a duplicate profile.
                tEstimatedTimeProfile.Id = tList.FirstOrDefault();
                Task.Run(async () =>
                {
                    await AzureCloud.EstimatedTimeTable.UpdateAsync(tEstimatedTimeProfile);
                }).GetAwaiter().GetResult();
            }
            else
            {
                Task.Run(async () =>
                {
                    await AzureCloud.EstimatedTimeTable.InsertAsync(tEstimatedTimeProfile);
                }).GetAwaiter().GetResult();
            }  

            // Reached only if the update or insert did not throw; otherwise Dirty stays true and a
            // later call tries again.
            Dirty = false;
        }

        public void DeleteFromDb()
        {
            try
            {
                var tEstimatedTimeDbs = default (MobileServiceCollection<EstimatedTimeDb, EstimatedTimeDb>);
                Task.Run(async () =>
                {
                    // Unlike SaveToDb, this filter compares Name with exact case.
                    tEstimatedTimeDbs = await AzureCloud.EstimatedTimeTable
                        .Where(u => u.UserId == StaticSettings.UserId && u.Name == Name)
                        .ToCollectionAsync();
                }).GetAwaiter().GetResult();
                
                Task.Run(async () =>
                {
                    // Only the first matching row is deleted, and any exception from the lookup or
                    // the delete is swallowed, so the caller never learns whether it worked.
                    await AzureCloud.EstimatedTimeTable
                        .DeleteAsync(tEstimatedTimeDbs?.FirstOrDefault());
                }).GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
