/*
 * Declares what an auto-tuning backend offers. It covers backing up and restoring settings,
 * choosing the mode and run setup, and starting or stopping tuning. It also reads progress, result
 * and position, saves the outcome, and gives manual motion with emergency stop, enable and both
 * directions.
 */
using Evmenex.EtherCAT.Models;

namespace Evmenex.EtherCAT.ViewModels
{
    public interface IAutoTuningBase
    {

        void Backup();
        void Restore();

        AutoTuningMode GetMode();
        void SetMode(AutoTuningMode mode);
        void SetRuningSetup(AutoTuningRuningSetup setup);
        AutoTuningRuningSetup GetRuningSetup();

        AutoTuningProgress GetTuningProgress();
        AutoTuningResult GetTuningResult();

        void SetTortuialConfig(int velocity, int acceleration);

        double GetCurrentPosition();

        void StartTuning();
        void StopTuning();

        void Save();

        void EStop();
        void EnableMotion(bool stat);
        void CW();
        void CCW();
   
    }
}
