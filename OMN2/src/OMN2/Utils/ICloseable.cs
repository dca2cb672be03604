/*
 * Internal contract exposing a single RequestClose event with plain EventArgs.
 */
using System;
namespace OMN2.Utils
{
	internal interface ICloseable
	{
		event EventHandler<EventArgs> RequestClose;
	}
}
