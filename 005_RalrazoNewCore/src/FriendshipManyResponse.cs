/*
 * Bulk friendship statuses; lacking DataMember attributes, the property name itself serves as the
 * key.
 */
using System.Collections.Generic;

using Ralrazo.NewCore.Contracts.DTOs;

namespace Ralrazo.NewCore
{
    public class FriendshipManyResponse : ResponseBase
    {
        public List<FriendshipMany> FriendshipStatuses { get; set; }
    }
}
