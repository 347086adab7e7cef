/*
 * Picks the PDO state machine class for a slave's protocol: Gmd gets GmdPdoStateMachine, and every
 * other AppProtocol value falls back to Rs232PdoStateMachine.
 */
using Evmenex.EtherCAT.Models;

namespace Evmenex.EtherCAT.Pdo
{
    public static class PdoStateMachineFactory
    {
        public static PdoStateMachine Create(AppProtocol protocol, int slaveNumber, ushort slaveAxis, PdoState state)
        {
            switch (protocol)
            {
                case AppProtocol.Gmd:
                    return new GmdPdoStateMachine(slaveNumber, slaveAxis, state);

                default:
                    return new Rs232PdoStateMachine(slaveNumber, slaveAxis, state);
            }
        }
    }
}
