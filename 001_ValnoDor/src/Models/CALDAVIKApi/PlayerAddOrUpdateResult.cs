/*
 * Holds the player id returned by an add-or-update request.
 */
using Newtonsoft.Json;

namespace ValnoDor.Models.CALDAVIKApi
{
	public class PlayerAddOrUpdateResult
    {
		[JsonProperty(PropertyName = "userId")]
		public string UserId { get; set; }
	}
}
