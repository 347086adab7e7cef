/*
 * Numbered keys that select which device information item to read.
 */
namespace Evmenex.EtherCAT.Interop
{
    public enum DeviceInfoParam
    {
        Name,
        OutputSize,
        InputSize,
        /// <summary>
        /// The explicit 4 leaves value 3 unused, so Delay is 5 and MailboxProtocol is 10.
        /// </summary>
        State = 4,
        Delay,
        Config_Address,
        ManufacturerId,
        TypeId,
        Rev,
        MailboxProtocol
    }
}
