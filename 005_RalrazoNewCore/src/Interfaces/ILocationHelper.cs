/*
 * Returns the last known latitude and longitude as strings.
 */
using Ralrazo.NewCore.API;
using Ralrazo.NewCore.Contracts.Requests;

namespace Ralrazo.NewCore.Interfaces
{
    public interface ILocationHelper
    {
        string getLastLatitude();
        string getLastLongitude();
    }
}
