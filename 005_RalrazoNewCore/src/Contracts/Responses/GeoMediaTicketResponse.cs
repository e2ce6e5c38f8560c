/*
 * Adds no members; it carries only what ResponseBase defines.
 */
using System.Runtime.Serialization;

using Ralrazo.NewCore.Contracts.DTOs;

namespace Ralrazo.NewCore.Contracts.Responses
{
    [DataContract]
    public class GeoMediaTicketResponse : ResponseBase
    {

    }
}
