/*
 * Event handler signature carrying the sender and a PropertyValidatingEventArgs.
 */
namespace Evmenex.EtherCAT.Models
{
    public delegate void PropertyValidatingEventHandler(object sender, PropertyValidatingEventArgs e);
}
