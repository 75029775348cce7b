/*
 * JSON wrapper whose updated_models field name must match the array's key.
 */
using System;

namespace Zalrania.SharedFetcher.Descriptors
{
	[Serializable]
	public class UpdatedModelsList
	{
		public UpdatedModel[] updated_models;
	}
}
