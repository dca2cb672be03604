/*
 * Carries a progress text and its percentage as a plain data holder.
 */
using System;

namespace OMN2.Services
{
	public class ProgressEntity
	{
		public string Progress{ get; set; }

		public int Percent { get; set; }
	}
}
