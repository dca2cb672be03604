/*
 * Single method that takes an Action to invoke.
 */
using System;
namespace	OMN2.Utils
{
	public interface IDispatchOnUIThread
	{
        void Invoke(Action action);
	}
}
