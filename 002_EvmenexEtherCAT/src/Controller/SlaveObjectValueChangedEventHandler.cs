/*
 * Signature for handlers that receive a sender and a SlaveObjectValueChangedEventArgs.
 */
namespace Evmenex.EtherCAT.Controller
{
    public delegate void SlaveObjectValueChangedEventHandler(object sender, SlaveObjectValueChangedEventArgs e);
}
