/*
 * A query for a response of class type T. SetParameters configures it, and Execute runs it and
 * calls back with a result or an exception, by default with CallWhenDifferent.
 */
using System;
using System.Net.NetworkInformation;
using Ralrazo.NewCore.API;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.NewCore
{
    public interface IQuery<T> where T: class
    {
        bool SetParameters(IQueryParameters pars);
        void Execute(ViewModelBase viewModel, Action<T, Exception> asyncCallback, CacheAndCallbackBehaviour callbackBehavior = CacheAndCallbackBehaviour.CallWhenDifferent);
        void Deactivate();
    }
}
