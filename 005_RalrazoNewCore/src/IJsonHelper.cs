/*
 * Parses a JSON string of friendships into a FriendshipManyResponse.
 */
using Ralrazo.NewCore.Contracts.Responses;

namespace Ralrazo.NewCore
{
    public interface IJsonHelper
    {
        FriendshipManyResponse GetFriendships(string json);
    }
}
