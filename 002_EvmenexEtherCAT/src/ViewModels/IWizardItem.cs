/*
 * Wizard step contract that raises Next or Previous events for navigation.
 */
using System;

namespace Evmenex.EtherCAT.ViewModels
{
    public interface IWizardItem
    {
        void RaiseNextEvent();

        void RaisePreviousEvent();

        event EventHandler Next;

        event EventHandler Previous;
    }
}
