/*
 * Describes one subscription, round-trips it through zlib-compressed XML and reports whether it
 * expires today or renews automatically.
 */
using System;
using System.Data.SqlTypes;
using OMN2.Utils;
using OMN2Core.Utils.Zlib;

namespace OMN2Core.DataObject
{
	public class SubscriptionObject
	{
		public string DbId { get; set; }
		public int SubId { get; set; }
		public string Name { get; set; }
		public int UserId { get; set; }
		public int ProductUserId { get; set; }
		public DateTime Created { get; set; }
		public DateTime Expires { get; set; }
		public bool Expired { get; set; }

		public SubscriptionObject Load(byte[] aBytes)
		{
		    // Any failure while unzipping or deserializing returns null instead of throwing, so
		    // callers must check for null.
		    try
		    {
		        return SerializationHelper.XmlDeserialize<SubscriptionObject>(ZlibBytes.Unzip(aBytes));
		    }
		    catch (Exception)
		    {
		        return null;
		    }
		}

		public byte[] Save()
		{
			return ZlibBytes.Zip(SerializationHelper.XmlSerialize(this));
		}

		public bool IsEpiringToday
		{
			get 
			{
				// Compares only the date part of Expires with the local DateTime.Today, so any
				// time on that day counts.
				if (Expires.Date == DateTime.Today)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		public bool IsAutoRenewing
		{
			get
			{
				// True only when Name ends with a space followed by Sub, matched case-sensitively:
				// "Topo Sub" passes, "TopoSub" does not. Name must not be null.
				if (this.Name.EndsWith(" Sub"))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}
	}
}
