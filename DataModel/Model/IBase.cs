/*
 * Contract for objects identified by a settable Guid ID.
 */
using System;

namespace DataModel.Model
{
	public interface IBase
	{
		Guid ID { get; set; }
	}
}
