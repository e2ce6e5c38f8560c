/*
 * Reports whether the network is available, and raises NetworkChanged through the delegate below
 * when that changes.
 */
using System;
using System.Net.NetworkInformation;

namespace Ralrazo.NewCore
{
    public interface IDeviceOperations
    {
        bool NetworkAvailable { get; }
        event NetworkStateChangeHandler NetworkChanged;
    }
    public delegate void NetworkStateChangeHandler(object sender, EventArgs e);
}
