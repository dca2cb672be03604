using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json.Linq;
using System;
using CALROREX.Azure;
using Microsoft.WindowsAzure.MobileServices;
using OMN2.Utils;
using System.Collections.Generic;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using System.IO;
using OMN2.Models;
using VeldeLia;
using OMN2.Map;
using OMN2Core.DataObject;

namespace OMN2Core.Azure
{
	class SyncHandler : IMobileServiceSyncHandler
	{
		public Task OnPushCompleteAsync(MobileServicePushCompletionResult result)
		{
			return Task.FromResult(0);
		}

		public async Task<JObject> ExecuteTableOperationAsync(IMobileServiceTableOperation operation)
		{
			try
			{
				return await operation.ExecuteAsync() as JObject;
			}
			catch (MobileServiceInvalidOperationException ex)
			{
				Func<Task<JObject>> t =null;
				Func<Task<JObject>> td =null;
				Func<Task<JObject>> tm =null;
				try
				{
					if (await ex.CancelAndUpdateItemAsync() is JObject)
					{
						return ex.Value;
					}
				}
				catch (Exception ex2)
				{
                    Console.WriteLine(ex2);
					if (ex.Response?.StatusCode == System.Net.HttpStatusCode.Conflict)
					{
						return ex.Value;
					}
                    var gpxDb = operation.Item.ToObject<GpxDb>();
                    var jo = operation.Item;
					string tFolder;
					string tId;
					var ht = true;
					switch (gpxDb._ClassName)
					{
						case "Declination":
							break;
						case "EquipmentType":
							break;
						case "MapType":
							t = async () => await operation.Table.UpdateAsync(operation.Item) as JObject;
							
                            break;
						case "MyMap":
							try
							{
								var tGpxDb = await DataObject.GpxDb.GetDb(gpxDb._Id);
								if (tGpxDb?._BackingStoreHelper1 != null && (gpxDb.ReceivedDate > DateTime.MinValue && tGpxDb.ReceivedDate > gpxDb.ReceivedDate || (tGpxDb.Edited > gpxDb.Edited && tGpxDb.Edited > gpxDb.Updated && tGpxDb.Edited > tGpxDb.Updated)))
								{
									ht = false;
									var tJO = jo.Value<JToken>("_BackingStoreHelper1");
									if(tJO != null && tJO["_Changed"].Value<bool>())
									{
										var tF=  Path.Combine(StaticSettings.AppDataPath, @"MyMapKmls/" + tGpxDb._Id + ".kml");
										var tC = File.OpenRead(tF);
										var tD = new MemoryStream();
										using (var tSR = new StreamReader(tC))
										{
											var tString = await tSR.ReadToEndAsync();
											var tBytes = System.Text.Encoding.UTF8.GetBytes(tString);
											Console.WriteLine(tF + "  "+tBytes);
											tD.Write(tBytes, 0, tBytes.Length);
											

										}
										tD.Seek(0, SeekOrigin.Begin);
										var tBuffer = new byte[32];
										tD.Read(tBuffer, 0, 32);
										tGpxDb.A7 = System.Text.UTF8Encoding.UTF8.GetString(tD.ToArray(), 0, (int)tD.Length);
										await tGpxDb.Save();

											jo["A7"] = tGpxDb.A7;
									}
								}
							}
							catch (Exception exx)
							{
								Console.WriteLine(exx);
							}
							break;
						case "Map":
							tId = gpxDb._Id + ".pkgs";
							tFolder = StaticSettings.LocalNetworkPkgsDir;
							var tList = new List<string>();

							tList = await StaticSettings.GetMasterPkgsList(tList, tId);

							if (StaticData.OMNRemovableDrivePath != "" && StaticData.OMNRemovableDrivePath != null)
							{
								var tFileName = Path.Combine(StaticData.OMNRemovableDrivePath, tId);
								if (File.Exists(tFileName))
								{
									var tPF = new OMN2.Map.Pkgs.PackagesFile();
									tPF.Load(tFileName);
									tList = await StaticSettings.GetMasterPkgsList(tList, tPF.FileName);
								}
							}

							if (tList.Count > 0)
							{
								try
								{
									string tFilePath;
									if (StaticSettings.LocalNetworkUsePkgs)
									{
										tFilePath = Path.Combine(tFolder, gpxDb._Id + ".pkgsg");
										if (File.Exists(tFilePath))
										{
											var tStream = File.OpenRead(tFilePath);
											var tPkgsg = MasterPkgsManager.LoadPkjgs(tStream);
											MasterPkgsManager.RemovePkgsGBA_GBS_PKGsGMap(gpxDb._Id, tPkgsg);
											MasterPkgsManager._cache = null;
											MasterPkgsManager.GetGBA(gpxDb._Id);
										}
										else
										{
											var tPkgs = MasterPkgsManager.LoadPkjgsFromPkgs(tList);
										}
									}
									tFilePath = Path.Combine(StaticSettings.PackagesFolder, gpxDb._Id + ".pkgsg");
									if (File.Exists(tFilePath))
									{
										var tStream = File.OpenRead(tFilePath);
										var tPkgsG = MasterPkgsManager.LoadPkjgs(tStream);
										MasterPkgsManager.RemovePkgsGBA_GBS_PKGsGMap(gpxDb._Id, tPkgsG);
										MasterPkgsManager._cache = null;
										MasterPkgsManager.GetGBA(gpxDb._Id);
									}
									else
									{
										var tPkgs = MasterPkgsManager.LoadPkjgsFromPkgs(tList);
									}
								}
								catch (Exception pkgs)
								{
									//ignore
								}
							}

							try
							{
								var tFilePath = Path.Combine(tFolder, gpxDb._Id + ".pkgsg");

								if (File.Exists(tFilePath))
								{
									var tFile = Path.Combine(StaticSettings.PackagesFolder, gpxDb._Id);
									if (gpxDb._ClassName == "Map")
									{
										tFile = Path.Combine(StaticSettings.AppDataPath, "Maps/" + gpxDb._Id + ".omn");
										if (!File.Exists(tFile))
										{
											tFile = Path.Combine(StaticSettings.AppDataPath, "MapSubscriptions/" + gpxDb._Id + ".omn");
										}
									}
									File.Copy(tFilePath, tFile, true);
									jo["DownloadDate"] = DateTime.UtcNow;
									ht = false;
								}
							}
							catch (Exception e10)
							{
								Console.WriteLine(e10);
							}
							break;
						case "Unit":
							t = async () => await operation.Table.UpdateAsync(operation.Item) as JObject;
							break;
						case "UserType":
							t = async () =>  await operation.Table.UpdateAsync(operation.Item) as JObject;
                            break;
					}
					try
					{
						if (ht)
						{
							if (t == null)
							{
								return await operation.Table.UpdateAsync(jo) as JObject;
							}
							return await t();
						}
						return jo;
					}
					catch (Exception ex3)
					{
                        Console.WriteLine(ex3);
						return null;
					}


				}
				throw;
			}
		}
	}
}
