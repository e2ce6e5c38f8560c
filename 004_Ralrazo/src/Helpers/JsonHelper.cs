/*
 * Builds a FriendshipManyResponse from JSON with Json.NET, reading the "status" string and one
 * FriendshipMany for each property of the "friendship_statuses" object.
 */
using System.Collections.Generic;
using Ralrazo.NewCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ralrazo.Helpers
{
    public class JsonHelper : IJsonHelper
    {
        public FriendshipManyResponse GetFriendships(string json)
        {
            var response = new FriendshipManyResponse();
            response.FriendshipStatuses = new List<FriendshipMany>();
            var part = JObject.Parse(json);
            response.Status = part["status"].Value<string>();
            foreach (var friends in part["friendship_statuses"].Children())
            {
                // Each child of "friendship_statuses" is a property named by a user id. For
                // example, {"123": {...}} gives UserId "123".
                var f = (JProperty) friends;
                var fm = new FriendshipMany();
                fm.UserId = f.Name;
                var friendStatus = new Friendship();
                // Reads three boolean flags from the property's value object.
                friendStatus.Following = f.Value["following"].Value<bool>();
                friendStatus.IsPrivate = f.Value["is_private"].Value<bool>();
                friendStatus.OutgoingRequest = f.Value["outgoing_request"].Value<bool>();
                fm.FriendshipStatus = friendStatus;
                response.FriendshipStatuses.Add(fm);
            }

            return response;
        }
    }
}
