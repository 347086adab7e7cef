/*
 * Contract for a disposable controller that exposes its view model and decides whether closing is
 * allowed.
 */
using Evmenex.EtherCAT.Models;
using System;

namespace Evmenex.EtherCAT.Controller
{
    public interface IViewModelController : IDisposable
    {
        ModelBase ViewModel { get; }
        bool CanClose();
    }
}
